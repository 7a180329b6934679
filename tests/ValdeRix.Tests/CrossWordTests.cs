/*
 * Tests CrossWord's composition and checking. The first test composes a grid from seven candidates
 * and checks three things: the cells are laid out row by row, each placed word's letters sit in
 * its own cells, and each word crosses another at a matching letter. It also checks that the item
 * with id 7 is not placed. The second test places two crossing words, types one wrong letter, and
 * expects Check to return only that word and to mark only that letter.
 */
using System.Collections.Generic;
using ValdeRix.ViewModels;
using Xunit;

namespace ValdeRix.Tests
{
    public class CrossWordTests
    {
        [Fact]
        public void ComposeCrossesWordsOnASharedLetterAndNeverOverlapsDifferentLetters()
        {
            var crossWord = new CrossWord(15);
            var candidates = new List<CrossWordItem>
            {
                new CrossWordItem(1, "janela", "window"),
                new CrossWordItem(2, "casa", "house"),
                new CrossWordItem(3, "livro", "book"),
                new CrossWordItem(4, "porta", "door"),
                new CrossWordItem(5, "mesa", "table"),
                new CrossWordItem(6, "gato", "cat"),
                new CrossWordItem(7, "rua2", "street"),
            };

            int placed = crossWord.Compose(candidates, 10);

            // Only a lower bound is asserted, not which of the other words end up placed.
            Assert.True(placed >= 4);
            Assert.DoesNotContain(crossWord.Words, w => w.Id == 7);
            Assert.Equal(crossWord.Columns * crossWord.Rows, crossWord.Cells.Count);
            for (int k = 0; k < crossWord.Cells.Count; k++)
            {
                // Cells are stored row by row: cell k sits at X = k % Columns and Y = k / Columns,
                // so with 15 columns cell 17 is at (2, 1).
                Assert.Equal(k % crossWord.Columns, crossWord.Cells[k].X);
                Assert.Equal(k / crossWord.Columns, crossWord.Cells[k].Y);
            }
            foreach (CrossWordItem word in crossWord.Words)
            {
                bool across = word.Orientation == CrossWordOrientation.HORIZONTAL;
                bool crosses = false;
                for (int i = 0; i < word.Word.Length; i++)
                {
                    CrossWordChar cell = word.Chars[i];
                    // The i-th char must be the very cell i steps from the word's start: an across
                    // word adds i to X and a down word adds i to Y, so the index is (Y + dy) *
                    // Columns + X + dx.
                    Assert.Same(cell, crossWord.Cells[(word.Y + (across ? 0 : i)) * crossWord.Columns + word.X + (across ? i : 0)]);
                    Assert.Equal(word.Word[i], cell.RightLetter);
                    // A cell shared by two words must join one across and one down word, and both
                    // words must have the same letter there.
                    if (cell.Words.Count == 2)
                    {
                        CrossWordItem other = cell.Words[0] == word ? cell.Words[1] : cell.Words[0];
                        Assert.NotEqual(word.Orientation, other.Orientation);
                        Assert.Equal(cell.RightLetter, other.Word[other.Chars.IndexOf(cell)]);
                        crosses = true;
                    }
                }
                // Every placed word must cross at least one other word, so a word standing alone
                // fails the test here.
                Assert.True(crosses);
                // A word's number appears as the Ordinal of its first cell.
                Assert.Equal(word.Number.ToString(), word.Chars[0].Ordinal);
            }
        }

        [Fact]
        public void CheckMarksAWronglyTypedWordWrongAndARightOneRight()
        {
            var crossWord = new CrossWord(15);
            var casa = new CrossWordItem(1, "CASA", "house");
            var sapo = new CrossWordItem(2, "SAPO", "frog");
            // Both words must be placed; they share the letters S and A, so they can cross.
            Assert.Equal(2, crossWord.Compose(new[] { casa, sapo }, 10));

            foreach (CrossWordChar cell in casa.Chars)
            {
                // CASA is typed in lower case and is still expected to be right, so the letter
                // comparison ignores case.
                cell.Letter = cell.RightLetter.ToString().ToLowerInvariant();
            }
            foreach (CrossWordChar cell in sapo.Chars)
            {
                // SAPO gets U in place of its final O, so only its fourth cell, at index 3, holds
                // a wrong letter.
                cell.Letter = cell.RightLetter == 'O' ? "U" : cell.RightLetter.ToString();
            }

            IList<CrossWordItem> wrong = crossWord.Check();

            // Check returns only the words that have a wrong letter, so CASA is absent even though
            // it shares a cell with SAPO.
            Assert.Equal(new[] { sapo }, wrong);
            Assert.True(casa.IsChecked && casa.IsRight);
            Assert.True(sapo.IsChecked && !sapo.IsRight);
            Assert.True(sapo.Chars[3].IsWrong);
            Assert.False(sapo.Chars[2].IsWrong);
        }
    }
}
