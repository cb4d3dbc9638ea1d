using System;
using IXTADOR.Core;
using System.Threading;
using System.Windows.Forms;

namespace IXTADOR.Interface.PPC
{
    /// <summary>
    /// Контрол с прогресс-баром, который используется в ModalProgressScreen и ProgressView.
    /// </summary>
    public abstract class VirtualProgressControl : Control
    {
        private Thread thread = Thread.CurrentThread;

        /// <summary>
        /// Конструктор по умолчанию.
        /// </summary>
        /// <param name="generator"></param>
        public VirtualProgressControl(IProgressGenerator generator)
        {
            // The control owns the generator and disposes it in Dispose.
            this.generator = generator;
            // Complete may be raised on a worker thread, so it is marshalled to the UI thread
            // before OnComplete runs.
            this.generator.Complete += delegate(object o, EventArgs e)
            {
                if (InvokeRequired)
                {
                    this.Invoke(new EventHandler(this.OnComplete));
                    return;
                }
                this.OnComplete(this, EventArgs.Empty);
            };
        }

        /// <summary>
        /// Заголовок окна.
        /// </summary>
        protected const string TITLE = "Пожалуйста, подождите";

        /// <summary>
        /// Заголовок контрола.
        /// </summary>
        private string statusLabel = string.Empty;
        /// <summary>
        /// Описание того что происходит в данный момент.
        /// </summary>
        private string actionText = string.Empty;

        /// <summary>
        /// Вызывается когда завершается работа с этым окном.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected abstract void OnComplete(object sender, EventArgs e);

        /// <summary>
        /// Отмена операции.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected virtual void OnCancel(object sender, EventArgs e)
        {
            // Cancelling hands this control to the generator's ShutDown.
            this.generator.ShutDown(this);
        }

        /// <summary>
        /// Освобождает генератор прогресса.
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            // The generator is disposed along with the control, so one generator belongs to one
            // progress control.
            this.generator.Dispose();
            base.Dispose(disposing);
        }

        private IProgressGenerator generator = null;
        private int progress = 0;
    }
}
