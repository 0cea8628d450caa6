using System;
using DalleZo.Utility;
using DalleZo.Windows.Forms.Utility;

namespace DalleZo.Avalanche.OptionSource
{
  /// <summary>
  /// Класс для реализации коалесцирования оповещений об изменениях данных.
  /// Каждые periodMs миллисекунд проверяет флаг того, 
  /// что были изменения данных и если это так - снимает этот флаг и 
  /// оповещает клиентов об изменениях.
  /// При последнем флаге snoozeOnDataChanged в true класс после каждого вызова 
  /// Report будет гасить свой таймер, что будет означать задержку периодом таймера на
  /// рассылку оповещений.
  /// </summary>
  internal class DataChangeEventThrottler : IDisposable
  {
    /// <summary>
    /// Snoozing is on by default, so each report pushes the next notification a full period further
    /// away.
    /// </summary>
    public DataChangeEventThrottler(VoidFunction onDataChanged, int periodMs)
      : this(onDataChanged, periodMs, true)
    {
    }

    private bool mySnoozeOnDataChanged = true;
    public DataChangeEventThrottler(VoidFunction onDataChanged, int periodMs, bool snoozeOnDataChanged)
    {
      myOnDataChanged = onDataChanged;
      mySnoozeOnDataChanged = snoozeOnDataChanged;

      myTimer = new CommonTimer(periodMs, new EventHandler(OnTimer));
      myTimer.Start();
    }

    public void Dispose()
    {
      myTimer.Stop();
      myTimer.Dispose();
    }
    public void ReportDataChanged()
    {
      // The flag is set before snoozing, so the next tick after the restart still sees the pending
      // change.
      myDataChanged = true;
      if (mySnoozeOnDataChanged)
      {
        Snooze();
      }
    }
    public void FireDataChanged()
    {
      if (myOnDataChanged != null)
      {
        // The flag is cleared before the callback runs, so a change reported from inside the
        // callback is kept for the next tick rather than lost.
        myDataChanged = false;
        myOnDataChanged();
      }
    }
    public void Snooze()
    {
      myTimer.Stop();
      myTimer.Start();
    }
    private void OnTimer(object source, EventArgs e)
    {
      if (!myDataChanged) return;
      // The timer is stopped while the callback runs and restarted afterwards, so the next tick is
      // a full period after the callback returns.
      myTimer.Stop();
      FireDataChanged();
      myTimer.Start();
    }

    private VoidFunction myOnDataChanged;
    private bool myDataChanged = false;

    private CommonTimer myTimer;
  }
}
