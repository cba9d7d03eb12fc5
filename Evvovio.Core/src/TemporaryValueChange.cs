using System;

namespace Evvovio.Core
{
    /// <summary>
    /// Applies a value change on creation and reverts it on disposal.
    /// </summary>
    public sealed class TemporaryValueChange : IDisposable
    {
        private readonly Action resetAction;

        /// <summary>
        /// Initializes a new instance of the <see cref="TemporaryValueChange"/> class and executes the <paramref name="setAction"/>.
        /// </summary>
        /// <param name="setAction">The action which sets the temporary value.</param>
        /// <param name="resetAction">The action which resets the value on disposal.</param>
        public TemporaryValueChange(Action setAction, Action resetAction)
        {
            _ = ArgumentGuard.ThrowIfNull(setAction);
            _ = ArgumentGuard.ThrowIfNull(resetAction);

            // The reset action is stored before the set action runs; if setAction throws, no
            // instance exists and nothing is reset.
            this.resetAction = resetAction;
            setAction();
        }

        /// <inheritdoc />
        public void Dispose()
        {
            // Every call runs the reset again; nothing guards against a double Dispose.
            resetAction();
        }
    }
}
