/*
 * Switches LocalizedText.CURRENT_LANGUAGE and reloads a props scene additively to check that a
 * placed table and Loc.T follow the game's language.
 */
using PeakRoulette.Example;
using PeakRoulette.Localization;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace PeakRoulette.Tests
{
    /// <summary>Job 8: texts follow the game's language.</summary>
    public class LocalizationTests
    {
        [Fact]
        public void TablesFollowTheGameLanguage()
        {
            using var host = new GameHost();
            var table = host.LoadIsland("Level_1", new Vector3(0f, 0f, 0f))[0];
            Assert.Equal("Place your bets!", table.MessageText.text);
            Assert.Equal("Spin the wheel", Loc.T("interact.spin"));

            LocalizedText.CURRENT_LANGUAGE = LocalizedText.Language.German;
            SceneManager.LoadScene("Level_1_Props", LoadSceneMode.Additive);
            // After the switch and an additive reload the same table shows German, and Loc.T puts
            // its argument into the text.
            Assert.Equal("Machen Sie Ihr Spiel!", table.MessageText.text);
            Assert.Equal("Noch 12 s fuer Einsaetze", Loc.T("screen.betting", 12));
            // An unknown key comes back as the key itself.
            Assert.Equal("no.such.key", Loc.T("no.such.key"));

            LocalizedText.CURRENT_LANGUAGE = LocalizedText.Language.French;
            SceneManager.LoadScene("Level_1_Props", LoadSceneMode.Additive);
            // French yields the English message.
            Assert.Equal("Place your bets!", table.MessageText.text);
        }
    }
}
