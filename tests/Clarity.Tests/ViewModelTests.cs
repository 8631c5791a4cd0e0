/*
 * Checks ViewModel.SetProperty through a small model: a change raises PropertyChanged for the
 * property's name and for each extra name passed, setting an equal value raises nothing and
 * returns false, and with no name given the test expects the calling member's name.
 */
using System.Collections.Generic;
using Torritix.Clarity.MVVM;
using Xunit;

namespace Clarity.Tests
{
    public class ViewModelTests
    {
        private class Model : ViewModel
        {
            private int _state;

            public int State { get { return _state; } set { SetProperty(ref _state, value, nameof(State), "Message"); } }

            public bool SetState(int value) { return SetProperty(ref _state, value); }
        }

        [Fact]
        public void SetProperty_RaisesEachNameOnChange_AndNothingWhenEqual()
        {
            var model = new Model();
            var raised = new List<string>();
            model.PropertyChanged += (s, e) => raised.Add(e.PropertyName);

            model.State = 1;
            model.State = 1;

            Assert.Equal(new[] { "State", "Message" }, raised);
            Assert.False(model.SetState(1));
            Assert.True(model.SetState(2));
            // Index 2 holds SetState's name because the second State = 1 and SetState(1) raised
            // nothing, so the list is State, Message, SetState.
            Assert.Equal("SetState", raised[2]);
        }
    }
}
