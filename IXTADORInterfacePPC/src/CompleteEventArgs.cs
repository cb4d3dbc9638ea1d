using System;

namespace IXTADOR.Interface.PPC
{
    /// <summary>
    /// Аргументы события завершения с признаком обработки
    /// </summary>
    public class CompleteEventArgs : EventArgs
    {
        /// <summary>
        /// Признак того, что событие обработано
        /// </summary>
        private bool handled;

        /// <summary>
        /// Создаёт экземпляр
        /// </summary>
        /// <param name="handled">Признак обработки</param>
        public CompleteEventArgs(bool handled)
        {
            // Usually created with false; a handler sets Handled to true to cancel the default
            // action.
            this.handled = handled;
        }

        /// <summary>
        /// Обработано ли событие
        /// </summary>
        public bool Handled
        {
            get
            {
                return handled;
            }
            set
            {
                handled = value;
            }
        }
    }
}
