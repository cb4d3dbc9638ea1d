using System;

namespace IXTADOR.Interface.PPC
{
    /// <summary>
    /// Пункт меню с флажками
    /// </summary>
    public class CheckableMenuItem : System.Windows.Forms.MenuItem
    {
        /// <summary>
        /// CheckStateChanged and Click are raised only when this item goes from unchecked to
        /// checked.
        /// </summary>
        private event EventHandler CheckStateChangedEvent;

        /// <summary>
        /// Событие, вызываемое при смене позиции
        /// </summary>
        public event EventHandler CheckStateChanged
        {
            add
            {
                CheckStateChangedEvent += value;
            }
            remove
            {
                CheckStateChangedEvent -= value;
            }
        }

        /// <summary>
        /// Тэг. Объект, который можно связать с проверкой
        /// </summary>
        public object tag;

        /// <summary>
        /// Событие, происходящее при нажатии на элемент меню
        /// </summary>
        protected override void OnClick(EventArgs e)
        {
            // The old state is saved before the siblings are cleared, because clearing them also
            // clears this item.
            bool oldCheckState = this.Checked;
            //расстановка флагов
            if (Parent != null)
            {
                // Acts like a radio group: every sibling is cleared and then only this item is
                // checked.
                foreach (System.Windows.Forms.MenuItem mi in Parent.MenuItems)
                {
                    mi.Checked = false;
                }
            }

            Checked = true;

            // если состояние пункта изменилось то вызываем обработчик события
            if (oldCheckState != Checked)
            {
                if (CheckStateChangedEvent != null)
                    CheckStateChangedEvent(this, EventArgs.Empty);
                // Clicking an item that is already checked raises no Click at all.
                base.OnClick(e);
            }
        }
    }
}
