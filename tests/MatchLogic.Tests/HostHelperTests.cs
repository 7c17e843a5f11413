using System;
using System.Collections.Generic;
using MatchLogic;
using MatchLogic.source.MatchLogic.Utils;
using Xunit;
using ZenviNix;
using LogLevel = MatchLogic.PelnetorServiceLogger.LogLevel;

namespace MatchLogic.Tests
{
    public class CardRulesTests
    {
        [Fact]
        public void CardFormatFilterFollowsTheRuleChanges2023Flag()
        {
            var filter = new CardFilter { filterType = CardFilter.CardFilterType.CardFormat, cardFormats = { CardFormat.TrainerItem } };
            var tool = new CardEntity(new CardSource { cardFormat = CardFormat.TrainerTool });
            var item = new CardEntity(new CardSource { cardFormat = CardFormat.TrainerItem });
            var supporter = new CardEntity(new CardSource { cardFormat = CardFormat.TrainerSupporter });
            bool Accepts(CardEntity card, bool ruleSet2023)
            {
                var board = new MatchBoard("m", GameMode.Standard, "p1", "Ann", "p2", "Bo", false, new Dictionary<string, bool> { ["RuleChanges2023"] = ruleSet2023 });
                return filter.ContainedInFilter(card, card, new StateInformation(new MatchOperation(board)));
            }

            Assert.True(Accepts(tool, false));
            Assert.False(Accepts(tool, true));
            Assert.True(Accepts(item, true));
            Assert.False(Accepts(supporter, false));
        }

        [Fact]
        public void GameplayTypeAndGameModePairsAreCheckedAndCorrected()
        {
            Assert.True(ValidGameplayTypeGameModeMap.IsValid(GameplayType.Friend, GameMode.Expanded));
            Assert.False(ValidGameplayTypeGameModeMap.IsValid(GameplayType.Ranked, GameMode.Expanded));
            Assert.Equal(GameMode.Standard, ValidGameplayTypeGameModeMap.CorrectGameModeIfInvalid(GameplayType.Ranked, GameMode.Expanded));
            Assert.Equal(GameMode.BuildAndBattle, ValidGameplayTypeGameModeMap.CorrectGameModeIfInvalid(GameplayType.BuildAndBattle, GameMode.Standard));
            Assert.Equal(GameplayType.Casual, ValidGameplayTypeGameModeMap.CorrectGameplayTypeIfInvalid(GameplayType.Solo));
        }
    }

    [Collection("caches")]
    public class HostHelperTests
    {
        [Fact]
        public void ServerCardPathLeavesOutEvolutionsReleasedAfterTheMatchStart()
        {
            CardSource Card(string id, string name, string date, string from, params string[] into) => new CardSource
                { cardSourceID = id, cardName = name, releaseDate = date, evolvesFrom = from, evolvesFromBase = { "Sproutle" }, evolvesInto = new List<string>(into) };
            var cards = new List<CardSource> { Card("evo-s1", "Sproutle", "2020-01-01", "", "Sprouter"),
                Card("evo-s2", "Sprouter", "2020-01-01", "Sproutle", "Sproutking"), Card("evo-s3", "Sproutking", "2030-01-01", "Sprouter") };
            var byId = new Dictionary<string, CardSource>();
            cards.ForEach(c => byId[c.cardSourceID] = c);
            try
            {
                new CardCacheAdapter().Initialize(byId, new EvolutionDictionaryBuilder().BuildEvolutionDictionary(cards));
                var board = new MatchBoard("m", GameMode.Standard, "p1", "Ann", new[] { "evo-s2" }, "p2", "Bo", new[] { "evo-s2" },
                    new DateBasedVersion(new DateTime(2025, 1, 1)), MatchMode.Standard, 6, false, new Dictionary<string, bool>());

                CardSource seen = board.p1Deck[0].cardSource;
                Assert.Empty(seen.evolvesInto);
                Assert.Equal("Sproutle", seen.evolvesFrom);
                Assert.Equal(new[] { "Sproutking" }, byId["evo-s2"].evolvesInto);
            }
            finally
            {
                CardCache.Clear();
                Example.Host.LoadData(Example.Host.DataFolder);
            }
        }

        [Fact]
        public void LogLinesReachTheHostAtItsLevels()
        {
            var flushed = new List<string>();
            var emitted = new List<(string text, LogLevel level)>();
            try
            {
                PelnetorServiceLogger.InitClientLogging(LogLevel.LOG, flushed.Add);
                CardCache.Get("log-missing-card");
                PelnetorServiceLogger.Log("log-dropped-warning", LogLevel.WARNING);
                Assert.Empty(flushed);
                PelnetorServiceLogger.Flush();
                Assert.Contains("CardID log-missing-card not found", string.Join("", flushed));
                Assert.DoesNotContain("log-dropped-warning", string.Join("", flushed));

                PelnetorServiceLogger.Reset();
                PelnetorServiceLogger.InitImmediateLogging((text, level) => emitted.Add((text, level)));
                CriticalErrorLogger.LogCriticalError("log-critical");
                Assert.Contains(emitted, e => e.level == LogLevel.ERROR && e.text.EndsWith("\nlog-critical"));
                Assert.Equal("log-critical", CriticalErrorLogger.GetAndClearCriticalLog());
                Assert.Equal("", CriticalErrorLogger.GetAndClearCriticalLog());
            }
            finally
            {
                PelnetorServiceLogger.Reset();
            }

            var cache = new LogCache();
            cache.Log(LogCacheLevel.Diag, "detail");
            cache.Log(LogCacheLevel.Error, "failure");
            Assert.Equal("failure", cache.GetRawText(LogCacheLevel.Warn));
            Assert.Equal("detail|failure", cache.GetRawText(LogCacheLevel.Diag, "|"));
            Assert.Equal(LogCacheLevel.Error, cache.State);
        }
    }
}
