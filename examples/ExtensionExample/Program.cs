/*
 * Shows an extension's life cycle. Run receives the hub and registers a HelloCommand in its
 * command bar's Application group. Main then plays the host: it lists every command the hub
 * recorded and invokes each one whose IsEnabled returns true.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using SeldeTec.FeedGhost.ExtensionsAPI;

namespace ExtensionExample
{
    /// <summary>
    /// A small extension: it adds one command to the command bar, and the command raises a
    /// notification.
    /// </summary>
    public class HelloExtension : Extension
    {
        public override void Run(FeedGhostHub feedGhostHub)
        {
            feedGhostHub.AddToCommandBar(CommandBarGroup.Application, new HelloCommand(feedGhostHub));
        }

        /// <summary>
        /// A new Guid is built from the same literal on every get, so the value is equal each time.
        /// </summary>
        public override Guid Id { get { return new Guid("6d0b8e0c-3f0a-4f55-9a3c-2f1f5c1d7a01"); } }
        public override string Title { get { return "Hello"; } }
        public override string Description { get { return "Adds a command that says hello."; } }
    }

    public class HelloCommand : Command
    {
        /// <summary>
        /// Kept from construction so that Invoke raises its notification through the same hub that
        /// Run was given.
        /// </summary>
        private FeedGhostHub _hub;

        public HelloCommand(FeedGhostHub hub)
        {
            _hub = hub;
        }

        public override string Title { get { return "Say hello"; } }
        public override string Description { get { return "Raises a notification."; } }
        public override Image Image24x24 { get { return null; } }
        public override Image Image16x16 { get { return null; } }

        public override bool IsEnabled(AppState appState)
        {
            return true;
        }

        public override void Invoke(AppState appState, IWin32Window owner)
        {
            // With Title "Say hello", the text reads "Hello from the Say hello command."; no click
            // handler is passed.
            _hub.RaiseNonModalNotification("Hello", "Hello from the " + Title + " command.", null);
        }
    }

    /// <summary>
    /// Does the host's part: runs the extension on the stand-in hub, lists what it added and
    /// invokes each enabled command.
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            StandInHub hub = new StandInHub();
            Extension extension = new HelloExtension();
            extension.Run(hub);

            AppState appState = new StandInAppState();
            foreach (var added in hub.Added)
            {
                Console.WriteLine("{0} added '{1}' to the {2}", extension.Title, added.Value.Title, added.Key);
                if (added.Value.IsEnabled(appState))
                {
                    // No window is passed as owner; HelloCommand does not use it.
                    added.Value.Invoke(appState, null);
                }
            }
        }
    }
}
