/*
 * Names the groups AddToCommandBar can place a Command in.
 */
namespace SeldeTec.FeedGhost.ExtensionsAPI
{
    public enum CommandBarGroup
    {
        Articles,
        Feeds,
        Application
    }
}
