// Stand-in for the game client (Wow.exe of _forever_, WowB.exe of _classic_beta_), which can't be
// had here; not the game. It is a plain window named after its program that stays open until it
// is closed, so the launcher can start it, see it running and put LoginNote over it.
using System.IO;
using System.Windows.Forms;

static class Program
{
    static void Main()
    {
        Form f = new Form();
        f.Text = "World of Warcraft (" + Path.GetFileName(Application.ExecutablePath) + ")";
        f.SetBounds(0, 0, 1024, 640);
        Application.Run(f);
    }
}
