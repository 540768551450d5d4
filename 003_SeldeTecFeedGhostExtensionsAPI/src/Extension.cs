/*
 * Abstract base for an extension: subclasses supply an Id, title, description and a Run method
 * that receives a FeedGhostHub, and may override state saving, loading and an options dialog.
 */
using System;

using System.Windows.Forms;
using System.Drawing;

namespace SeldeTec.FeedGhost.ExtensionsAPI
{
    public abstract class Extension
    {
        public abstract void Run(FeedGhostHub feedGhostHub);
        public abstract Guid Id { get; }
        public abstract string Title { get; }
        public abstract string Description { get; }
        public virtual Image Image { get { return null;}}

        public virtual void SerializeState(string suggestedFile)
        {

        }
        public virtual void DeserializeState(string suggestedFile)
        {

        }

        public virtual bool SupportsOptionsDialog
        {
            get { return false; }
        }
        /// <summary>
        /// Default throws NotSupportedException, consistent with SupportsOptionsDialog defaulting
        /// to false.
        /// </summary>
        public virtual void InvokeOptionsDialog(IWin32Window owner)
        {
            throw new NotSupportedException();
        }
    }
}
