namespace Evvovio.Legacy.File
{
    /// <summary>
    /// Temporary files of a clerk (Sachbearbeiter), below the temp directory of the drive mapper.
    /// </summary>
    internal sealed class TempFile : ITempFile
    {
        private readonly DriveMapper driveMapper;
        private readonly string sachbearbeiter;

        public TempFile(DriveMapper driveMapper, string sachbearbeiter)
        {
            this.driveMapper = driveMapper;
            this.sachbearbeiter = sachbearbeiter;
        }
    }
}
