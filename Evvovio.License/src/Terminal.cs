namespace Evvovio.License
{
    using System.Collections.Generic;

    /// <summary>
    /// A terminal (workstation) and the workstation modules assigned to it.
    /// </summary>
    public class Terminal
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Terminal"/> class.
        /// </summary>
        /// <param name="modules">The modules assigned to the terminal.</param>
        public Terminal(IEnumerable<int> modules)
        {
            this.Modules = new HashSet<int>(modules);
        }

        /// <summary>
        /// Gets or sets the terminal number.
        /// </summary>
        public int Number { get; set; }

        /// <summary>
        /// Gets or sets the local key of the workstation using the terminal number.
        /// </summary>
        public string LocalKey { get; set; }

        /// <summary>
        /// Gets or sets how often the workstation of the terminal has changed.
        /// </summary>
        public int Counter { get; set; }

        /// <summary>
        /// Gets the modules assigned to the terminal.
        /// </summary>
        public ISet<int> Modules { get; }
    }
}
