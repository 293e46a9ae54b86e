using System.Collections.Generic;
using System.Windows.Input;
using RG.WPF.Toolkit.Actions;
using Xunit;

namespace Toolkit.Tests
{
    /// <summary>
    /// Drives the commands through ICommand, as a bound button does: it asks CanExecute, then
    /// calls Execute with its CommandParameter.
    /// </summary>
    public class SimpleCommandTests
    {
        [Fact]
        public void WithoutPredicate_CanExecute_AndExecutePassesTheParameter()
        {
            var received = new List<object>();
            ICommand command = new SimpleCommand(null, p => received.Add(p));

            Assert.True(command.CanExecute("a"));
            command.Execute("a");

            Assert.Equal(new object[] { "a" }, received);
        }

        [Fact]
        public void PredicateDecides_AndRefusedExecuteDoesNothing()
        {
            var received = new List<object>();
            ICommand command = new SimpleCommand(p => (int)p > 0, p => received.Add(p));

            Assert.True(command.CanExecute(1));
            Assert.False(command.CanExecute(0));
            command.Execute(0);
            command.Execute(2);

            Assert.Equal(new object[] { 2 }, received);
        }

        [Fact]
        public void Typed_ReceivesItsParameter_AndOtherTypesArriveAsDefault()
        {
            var received = new List<string>();
            ICommand command = new SimpleCommand<string>(s => received.Add(s));

            Assert.True(command.CanExecute(null));
            command.Execute("poem");
            command.Execute(5);

            Assert.Equal(new[] { "poem", null }, received);
        }
    }
}
