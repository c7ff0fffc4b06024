/*
 * Checks Lang: Set takes a language code in any case, and T falls back to English, then to the key
 * itself. Lang is shared static state, so finally restores English.
 */
using TelroTia;
using Xunit;

namespace TelroTia.Tests
{
    public class LauncherTests
    {
        [Fact]
        public void LanguageGivesRussianTheChatTextsAndFallsBackToTheText()
        {
            try
            {
                Lang.Set("ru");
                Assert.Equal("Чат ботов", Lang.T("chat.title"));
                Lang.Set("RU");
                Assert.Equal("Bot chat...", Lang.T("btn.chat"));
                Assert.Equal("Now: Normal.", Lang.T("realm.now", Lang.T("realm.normal")));
                // With too few arguments for its placeholders, T returns the text unfilled.
                Assert.Equal("Login port {0}, world port {1}", Lang.T("info.ports", 1119));
                Assert.Equal("no.such.key", Lang.T("no.such.key"));
            }
            finally { Lang.Set("en"); }
        }
    }
}
