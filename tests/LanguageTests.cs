/*
 * Checks that, once the game has started, each load of a language keeps its own strings but ends
 * with the four guard skin names over them.
 */
using System.Collections.Generic;
using Example;
using RoR2;
using Xunit;

namespace Tests
{
	public class LanguageTests
	{
		public LanguageTests()
		{
			BodyCatalog.availability = new ResourceAvailability();
		}

		[Fact]
		public void EveryLoadSetsTheFourSkinNamesAfterTheLanguagesOwnStrings()
		{
			Program.StartGame(Program.BuildEnforcerBody());
			var language = new Language(new Dictionary<string, string> { { "ENFORCER_BODY_NAME", "Enforcer" }, { "FENBEVIK_SKIN_GUARD_GOLD_NAME", "Gold" } });

			// LoadStrings clears the table, so the second pass proves the names come back on every
			// load; the language's own "Gold" must still give way to "Guard Gold".
			for(var load = 0; load < 2; load++)
			{
				language.LoadStrings();
				Assert.Equal("Enforcer", language.GetStringByToken("ENFORCER_BODY_NAME"));
				Assert.Equal("Guard Steel", language.GetStringByToken("FENBEVIK_SKIN_GUARD_STEEL_NAME"));
				Assert.Equal("Guard Gold", language.GetStringByToken("FENBEVIK_SKIN_GUARD_GOLD_NAME"));
				Assert.Equal("Guard Bronze", language.GetStringByToken("FENBEVIK_SKIN_GUARD_BRONZE_NAME"));
				Assert.Equal("Guard Silver", language.GetStringByToken("FENBEVIK_SKIN_GUARD_SILVER_NAME"));
			}
		}
	}
}
