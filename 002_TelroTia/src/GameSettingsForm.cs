namespace TelroTia
{
    // Issue 7 writes the Game settings window; until then only the form BotCountForm opens.
    public class GameSettingsForm : FriendFrame
    {
        public bool Changed;
        public GameSettingsForm(string root) : base(Lang.T("game.title")) { }
    }
}
