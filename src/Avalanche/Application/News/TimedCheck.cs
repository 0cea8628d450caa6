/*
 * TimedEventProcedure matches the EventHandler signature and performs no action when invoked.
 */
using System;

namespace Avalanche.Application.News {
  internal class TimedCheck {
    public TimedCheck() {
    }

    public void TimedEventProcedure(object sender, EventArgs args) {
    }
  }
}
