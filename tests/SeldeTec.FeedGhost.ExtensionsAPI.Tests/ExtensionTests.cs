/*
 * Checks the defaults that Extension supplies when a subclass overrides only its required members:
 * no image, no options dialog, and InvokeOptionsDialog throwing NotSupportedException even when
 * called.
 */
using System;
using Xunit;

namespace SeldeTec.FeedGhost.ExtensionsAPI.Tests
{
    public class ExtensionTests
    {
        private class BareExtension : Extension
        {
            public override void Run(FeedGhostHub feedGhostHub) { }
            public override Guid Id { get { return Guid.Empty; } }
            public override string Title { get { return "Bare"; } }
            public override string Description { get { return "Overrides only what it must."; } }
        }

        [Fact]
        public void DefaultsOfferNoImageAndNoOptionsDialog()
        {
            Extension extension = new BareExtension();

            Assert.Null(extension.Image);
            Assert.False(extension.SupportsOptionsDialog);
            Assert.Throws<NotSupportedException>(() => extension.InvokeOptionsDialog(null));
        }
    }
}
