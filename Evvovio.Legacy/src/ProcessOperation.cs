/*
 * Starts or prepares processes after running the given path through the drive mapper, so callers
 * can pass unmapped paths.
 */
using System.Diagnostics;
using Evvovio.Legacy.Extensions;
using Evvovio.Legacy.File;

namespace Evvovio.Legacy
{
    internal class ProcessOperation : IProcess
    {
        private readonly IDriveMapper driveMapper;

        public ProcessOperation(IDriveMapper driveMapper)
        {
            this.driveMapper = driveMapper;
        }

        public Process Create(string path, string arguments = null)
        {
            // Returns an unstarted Process that the caller owns and must dispose.
            return new Process { StartInfo = { FileName = driveMapper.MapPath(path), Arguments = arguments } };
        }

        public Process Start(string path, string arguments = null)
        {
            // Null arguments select the single-parameter Process.Start overload; the returned
            // Process is left to the caller.
            if (arguments == null)
            {
#pragma warning disable CA2000 // should not be disposed in this manner
                return Process.Start(driveMapper.MapPath(path));
#pragma warning restore CA2000
            }
            else
            {
#pragma warning disable CA2000 // should not be disposed in this manner
                return Process.Start(driveMapper.MapPath(path), arguments);
#pragma warning restore CA2000
            }
        }

        public bool TryStart(string path, string arguments)
        {
            // Disposing the Process object after the start attempt only frees its handle; a
            // started process keeps running.
            using (var process = Create(path, arguments))
            {
                return process.TryStart();
            }
        }
    }
}
