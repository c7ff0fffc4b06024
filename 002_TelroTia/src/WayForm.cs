/*
 * Modal chooser in which the tunnel, VPN and ports buttons store their constant in Way and close
 * the form. Cancel stores -1, the value Way also keeps if the form closes another way. Labels and
 * notes are looked up by way number, so "host.way.0" to "host.way.2" must match the constants 0 to
 * 2.
 */
using System.Drawing;
using System.Windows.Forms;

namespace TelroTia
{
    // Chooser for the way friends reach the realm: tunnel, VPN or open ports.
    public class WayForm : FriendFrame
    {
        public const int Tunnel = 0, Vpn = 1, Ports = 2, All = 3;
        /// <summary>
        /// -1 means no choice was made.
        /// </summary>
        public int Way = -1;

        public WayForm() : base(Lang.T("host.way.title"))
        {
            int y = 218;
            foreach (int way in new[] { Tunnel, Vpn, Ports })
            {
                // Each button's handler keeps its own way value.
                int pick = way;
                FButton b = Mk(Lang.T("host.way." + way), BtnKind.Small, 44, y, 200, 40);
                b.Click += delegate { Way = pick; Close(); };
                // Buttons and notes both step 74 px, so each note sits beside its button.
                y += 74;
            }
            Mk(Lang.T("host.way.cancel"), BtnKind.Small, 520, 458, 116, 40).Click += delegate { Way = -1; Close(); };
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics; PaintFrame(g, Lang.T("host.way.title"));
            using (Font f = Art.Ui(9f))
            {
                int y = 212;
                // i runs over 0 to 2, the same values as Tunnel, Vpn and Ports.
                for (int i = 0; i < 3; i++)
                {
                    Skin.Text(g, Lang.T("host.way." + i + ".note"), f, Skin.Txt, new RectangleF(256, y, 380, 54));
                    y += 74;
                }
                Skin.Text(g, Lang.T("host.way.ru"), f, Skin.Txt2, new RectangleF(44, 438, 466, 18));
            }
        }
    }
}
