/*
 * Tests Classifier.Load and SearchMatch on the "Статус" and "Степень" classifiers, asserting
 * order, caching by id, unknown and null ids, duplicate collapsing, watermarks, Specific groups
 * and word-prefix search.
 */
using System;
using System.Linq;
using Xunit;
using XmlClassifier;

namespace CladrBrowser.Tests
{
    public class ClassifierTests
    {
        [Fact]
        public void LoadGivesItemsInDocumentOrderWithTheirTextAsId()
        {
            var status = Classifier.Load("Статус");

            // The first item's Id is empty like its Value, since an Item without an Id attribute
            // takes its text as Id.
            Assert.Equal(new[] { "", "Студент", "Выпускник" }, status.Select(i => i.Id));
            Assert.Equal(new[] { "", "Студент", "Выпускник" }, status.Select(i => i.Value));
        }

        [Fact]
        public void LoadCachesEachClassifierById()
        {
            // Assert.Same needs the very same instance, not merely an equal list.
            Assert.Same(Classifier.Load("Степень"), Classifier.Load("Степень"));
        }

        [Fact]
        public void LoadOfUnknownIdGivesNullAndOfNullIdThrows()
        {
            Assert.Null(Classifier.Load("Нет такого"));
            Assert.Throws<ArgumentNullException>(() => Classifier.Load(null));
        }

        [Fact]
        public void DuplicateItemsCollapseToTheFirst()
        {
            // Fails if more than one loaded item has the Value "Студент".
            Assert.Single(Classifier.Load("Статус"), i => i.Value == "Студент");
        }

        [Fact]
        public void WatermarkAttributeIsRead()
        {
            Assert.Equal("Введите статус", Classifier.Load("Статус").First(i => i.Id == "").Watermark);
        }

        [Fact]
        public void SpecificGroupBecomesTheItemsOfTheItemItNames()
        {
            var scientist = Classifier.Load("Степень").First(i => i.Id == "Учёный");

            // Учёный's children are the Specific group it names, kept in group order.
            Assert.Equal(new[] { "Кандидат наук", "Доктор наук" }, scientist.Select(i => i.Value));
        }

        [Fact]
        public void SearchMatchFindsAWordPrefixInAnyWordIgnoringCase()
        {
            var degree = Classifier.Load("Степень");

            Assert.Equal(new[] { "Бывший выпускник" }, degree.SearchMatch("ВЫПУ").Select(i => i.Value));
            // "пуск" lies inside "выпускник" but begins no word, so nothing matches.
            Assert.Empty(degree.SearchMatch("пуск"));
            // A null query yields null rather than an empty sequence.
            Assert.Null(degree.SearchMatch(null));
        }
    }
}
