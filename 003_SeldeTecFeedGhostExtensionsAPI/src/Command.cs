using System.Drawing;
using System.Windows.Forms;

namespace SeldeTec.FeedGhost.ExtensionsAPI
{
    /// <summary>
    /// Base class for all commands.
    /// </summary>
    public abstract class Command
    {
        /// <summary>
        /// The title or name of this command.
        /// This will appear in tooltips.
        /// </summary>
        public abstract string Title { get; }

        /// <summary>
        /// A verbose description of this command.
        /// This will appear in tooltips.
        /// </summary>
        public abstract string Description { get; }

        /// <summary>
        /// A 24x24 image of this command.
        /// Can be null.
        /// </summary>
        public abstract Image Image24x24 { get; }

        /// <summary>
        /// A 16x16 image of this command.
        /// Can be null.
        /// </summary>
        public abstract Image Image16x16 { get; }

        /// <summary>
        /// Determines if this command is currently enabled within the app.
        /// </summary>
        /// <param name="appState">The current AppState of the app.</param>
        /// <returns><see langword="true" /> if enabled; otherwise <see langword="false" />.</returns>
        public abstract bool IsEnabled(AppState appState);

        /// <summary>
        /// Invokes this command.
        /// </summary>
        /// <param name="appState">The current AppState of the app.</param>
        /// <param name="owner">The owner window for any UI this command wants to show.</param>
        public abstract void Invoke(AppState appState, IWin32Window owner);
    }
}
