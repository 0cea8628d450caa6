using System;
using System.Windows.Forms;
using DalleZo.Utility;

namespace DalleZo.Windows.Forms.Utility
{
    /// <summary>
    /// Обертка вокруг таймера по умолчанию
    /// </summary>
    public class SingleTickTimer
    {
        /// <summary>
        /// Создает таймер и вызывает событие по умолчанию (EventArgs.Empty)
        /// </summary>
        /// <param name="intervalMs">Интервал вызова события</param>
        /// <param name="eventHandler">Обработчик события</param>
        public SingleTickTimer(int intervalMs, EventHandler eventHandler) : this(intervalMs)
        {
            // The null check runs after the base constructor has already created the Forms timer.
            Param.NotNull(eventHandler);
            myEventHandler = eventHandler;
        }

        /// <summary>
        /// Создает таймер и вызывает событие по умолчанию (EventArgs.Empty)
        /// </summary>
        /// <param name="intervalMs">Интервал вызова события</param>
        protected SingleTickTimer(int intervalMs)
        { 
            myTimer = new Timer();
            myTimer.Interval = intervalMs;
            myTimer.Tick += new EventHandler(myTimer_Tick);
        }

        /// <summary>
        /// Stopping before the handler runs makes each Start give exactly one call.
        /// </summary>
        void myTimer_Tick(object sender, EventArgs e)
        {
            myTimer.Stop();
            FireUserHandler();
        }

        /// <summary>
        /// Вызывается таймером для вызова пользовательского события
        /// </summary>
        protected virtual void FireUserHandler()
        {
            if (myEventHandler != null) 
                myEventHandler(this, new EventArgs());
        }

        /// <summary>
        /// Запускает таймер
        /// </summary>
        public void Start()
        {
            myTimer.Start();
        }

        /// <summary>
        /// Обработчик события по умолчанию
        /// </summary>
        protected EventHandler myEventHandler;

        /// <summary>
        /// Таймер
        /// </summary>
        private Timer myTimer;
    }

    /// <summary>
    /// EventArgs that carry a single value, given to the constructor and read-only after that.
    /// </summary>
    public class SingleParamArgs<Param> : EventArgs {

        public SingleParamArgs(Param value)
        {
            myValue = value;
        }

        /// <summary>
        /// Параметр расширения
        /// </summary>
        public Param Value { get {
            return myValue;
        } }
        /// <summary>
        /// Параметр расширения
        /// </summary>
        private Param myValue;
    }

    /// <summary>
    /// Таймер для отображения ToolTip
    /// </summary>
    /// <typeparam name="P">Параметры события</typeparam>
    public class SingleTickTimer<P> : SingleTickTimer
    {
        /// <summary>
        /// Создает таймер вызывающий однократно событие в интервале
        /// </summary>
        /// <param name="intervalMs">Интервал</param>
        /// <param name="eventHandler">Обработчик отображения</param>
        /// <param name="param">Параметр</param>
        public SingleTickTimer(int intervalMs, EventHandler<SingleParamArgs<P>> eventHandler, P param) : base(intervalMs)
        {
            Param.NotNull(eventHandler);
            // This field hides the base myEventHandler, so the base one stays null and only the
            // typed handler is called.
            myEventHandler = eventHandler;

            // This timer is separate from the one the base constructor made. The public base
            // Start() starts only the base timer, whose tick calls the overridden FireUserHandler
            // and so still delivers the parameter. The private Start below and this timer are
            // never reached from the shown code.
            myTimer = new Timer();
            myTimer.Interval = intervalMs;
            myTimer.Tick += new EventHandler(myTimer_Tick);

            myParam = param;
        }

        void myTimer_Tick(object sender, EventArgs e)
        {
            myTimer.Stop();
            FireUserHandler();
        }

        protected override void FireUserHandler()
        {
            // A new SingleParamArgs is built on every firing, wrapping the value given to the
            // constructor.
            if (myEventHandler != null)
                myEventHandler(this, new SingleParamArgs<P>(myParam)); 
        }

        /// <summary>
        /// Обработчик отображения
        /// </summary>
        protected new EventHandler<SingleParamArgs<P>> myEventHandler;

        /// <summary>
        /// Запускает таймер
        /// </summary>
        private void Start()
        {
            myTimer.Start();
        }

        /// <summary>
        /// Таймер
        /// </summary>
        private Timer myTimer;

        /// <summary>
        /// Параметр для показа ToolTip
        /// </summary>
        private P myParam;
    }
}
