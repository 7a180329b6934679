/*
 * xUnit tests pin down the behaviour of the view models: change notifications carry an
 * ExPropertyChangedEventArgs whose SourceProperty flag marks the property actually set,
 * BeginEdit/CancelEdit restore a snapshot, and IdiomTest masks, checks and hints an answer word.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using ValdeRix.ViewModels;
using Xunit;

namespace ValdeRix.Tests
{
    public class ViewModelTests
    {
        [Fact]
        public void AChangeMarksDirtyAndFlagsOnlyTheChangedPropertyAsSource()
        {
            var pair = new SubjectPair();
            var sources = new List<string>();
            var others = new List<string>();
            pair.PropertyChanged += (s, e) =>
            {
                // The cast assumes every raised event uses ExPropertyChangedEventArgs; a plain
                // PropertyChangedEventArgs would throw here.
                if (((ExPropertyChangedEventArgs)e).SourceProperty) sources.Add(e.PropertyName);
                else others.Add(e.PropertyName);
            };

            pair.Subject1 = "Inglês";

            Assert.True(pair.IsDirty);
            Assert.Equal(new[] { "Subject1" }, sources);
            // Subject2 is only required among the non-source notifications; other names may appear
            // there too.
            Assert.Contains("Subject2", others);
        }

        [Serializable]
        private class Edited : ViewModelBase
        {
            private string m_Title = "antes";

            public string Title
            {
                get { return m_Title; }
                set { m_Title = value; OnPropertyChanged("Title"); }
            }
        }

        [Fact]
        public void CancelEditPutsBackTheValuesAndFlagsOfBeginEdit()
        {
            var vm = new Edited();
            var inEdition = new List<bool>();
            vm.PropertyChanged += (s, e) => { if (e.PropertyName == "InEdition" && ((ExPropertyChangedEventArgs)e).SourceProperty) inEdition.Add(vm.InEdition); };

            vm.BeginEdit();
            // A clone taken mid-edit must not report InEdition.
            Assert.False(vm.Clone<Edited>().InEdition);
            vm.Title = "depois";
            vm.CancelEdit();

            Assert.Equal("antes", vm.Title);
            Assert.False(vm.IsDirty);
            // Only source notifications count, so InEdition must be set exactly twice: true by
            // BeginEdit, false by CancelEdit.
            Assert.Equal(new[] { true, false }, inEdition);
        }

        [Fact]
        public void IdiomTestChecksTheAnswerAndGivesTheHint()
        {
            var test = new IdiomTest(1, "Take it easy", "Vá com calma", "easy", 2);

            Assert.Equal("take it ____", test.MaskedExpression);
            // Masking matches whole words regardless of case, so "take" hides "Take" but leaves
            // "overtake" intact.
            Assert.Equal("____ it easy, don't overtake", new IdiomTest(2, "Take it easy, don't overtake", "", "take", 3).MaskedExpression);
            test.UserAnswer = " EASY ";
            test.ShowResults = true;
            Assert.Equal("easy (acertou)", test.ResultString);
            test.CommandDica.Execute(null);
            // With the answer "easy", the hint keeps the first and last letters and hides the two
            // in between.
            Assert.Equal("e__y", test.Cue);
        }
    }
}
