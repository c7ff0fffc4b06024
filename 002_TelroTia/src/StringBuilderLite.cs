/*
 * Accumulates lines, each ending in CRLF, and returns them joined as one string.
 */
namespace TelroTia {
	public class StringBuilderLite {
		private System.Text.StringBuilder sb = new System.Text.StringBuilder();
		public void Add(string line) {
			sb.Append(line).Append("\r\n");
		}
		public override string ToString() {
			return sb.ToString();
		}
	}
}
