using System.Windows.Forms;
using System.Drawing;


namespace IXTADOR.Interface.PPC
{
    /// <summary>
    /// Класс описывает текущий внешний вид всех экранов
    /// </summary>
    public class VisualStyle
    {
        /// <summary>
        /// Флаг, указывающий, может ли данное устройство рисовать градиенты быстрыми средствами рисования
        /// </summary>
        public static bool CanFillGradient
        {
            // Capability flag; the getter returns the stored value without querying the device.
            get { return VisualStyle.canFillGradient; }
            // Setting the same value again does nothing; only a real change triggers a redraw of
            // every screen, so callers need not check the current value first.
            set
            {
                if (VisualStyle.canFillGradient != value)
                {
                    // The field is updated before RefreshScreens, so screens redrawn during the
                    // refresh read the new value rather than the old one.
                    VisualStyle.canFillGradient = value;
                    // RefreshScreens runs inside the setter, so the setter returns only after the
                    // screens have been refreshed.
                    ScreenManager.RefreshScreens();
                }
            }
        }


        /// <summary>
        /// Флаг, указывающий, включен ли режим заливки градиентами
        /// </summary>
        public static bool FillGradient
        {
            // User preference for gradient fills; CanFillGradient holds the device capability
            // separately.
            get { return VisualStyle.fillGradient; }
            // Same rule as CanFillGradient: screens are refreshed only when the value changes.
            set
            {
                if (VisualStyle.fillGradient != value)
                {
                    // Assign before refreshing; swapping these two lines would redraw screens with
                    // the previous setting.
                    VisualStyle.fillGradient = value;
                    // Every screen is refreshed from inside the setter before it returns.
                    ScreenManager.RefreshScreens();
                }
            }
        }

        /// <summary>
        /// Шрифт простого текста
        /// </summary>
        public static readonly Font PlainTextFont = new Font("Tahoma", 9, FontStyle.Regular);

        /// <summary>
        /// Шрифт заголовков
        /// </summary>
        public static readonly Font TitleFont = new Font("Tahoma", 9, FontStyle.Bold);

        /// <summary>
        /// Шрифт в полях ввода
        /// </summary>
        public static readonly Font InputTextFont = new Font("Tahoma", 9, FontStyle.Regular);

        /// <summary>
        /// Шрифт заголовков на экранах
        /// </summary>
        public static readonly Font HeaderFont = new Font("Tahoma", 11, FontStyle.Bold);

        /// <summary>
        /// Шрифт текста в строках поиска
        /// </summary>
        public static readonly Font SettingsFont = new Font("Tahoma", 8, FontStyle.Regular);

        /// <summary>
        /// Шрифт в информационных диалогах
        /// </summary>
        public static readonly Font InfoFont = new Font("Tahoma", 9, FontStyle.Regular);

        /// <summary>
        /// Цвет для выделения важного текста в информационном диалоге
        /// </summary>
        public static readonly Color InfoSpecialColor = Color.Orange;

        /// <summary>
        /// Цвет обычного текста
        /// </summary>
        public static readonly Color PlainTextForeColor = Color.Black;
        
        /// <summary>
        /// Цвет подписей заголовков
        /// </summary>
        public static readonly Color HeaderForeColor = Color.DarkBlue;

        /// <summary>
        /// Цвет линей подчеркания заголовков
        /// </summary>
        public static readonly Color HeaderLineColor = Color.DarkBlue;

        /// <summary>
        /// Цвет заднего плана на экранах
        /// </summary>
        public static readonly Color ContentsBackgroundColor = Color.LightYellow;

        /// <summary>
        /// Цвет текста в строке статуса
        /// </summary>
        public static readonly Color StatusColor = Color.SteelBlue;

        /// <summary>
        /// Цвет фона кнопок
        /// </summary>
        public static readonly Color ButtonBackColor = Color.Orange;
        
        /// <summary>
        /// Цвет подписей на кнопках
        /// </summary>
        public static readonly Color ButtonForeColor = Color.White;

        /// <summary>
        /// Цвет линии заголовка типовой таблицы
        /// </summary>
        public static readonly Color ListHeaderColor = Color.LightSteelBlue;

        /// <summary>
        /// Цвет фона информационных экранов
        /// </summary>
        public static readonly Color InfoDialogBackColor = Color.Lavender;

        /// <summary>
        /// Цвет информационных текстов
        /// </summary>
        public static readonly Color ProviderTextForeColor = Color.DarkOrange;

        /// <summary>
        /// Цвет фона типового экрана в состоянии "Ошибка"
        /// </summary>
        public static readonly Color PaymentFail = Color.LightPink;

        /// <summary>
        /// Цвет фона типового экрана в состоянии "Не обработан"
        /// </summary>
        public static readonly Color PaymentNotProcessed = Color.LightGray;

        /// <summary>
        /// Цвет фона типового экрана в состоянии "Оплачен"
        /// </summary>
        public static readonly Color PaymentPayed = Color.LightGreen;

        /// <summary>
        /// Цвет фона типового экрана в состоянии "Формирование"
        /// </summary>
        public static readonly Color PaymentProcessing = Color.LightGray;

        /// <summary>
        /// Цвет фона типового экрана в состоянии "Ожидание подтверждения"
        /// </summary>
        public static readonly Color PaymentWaitSms = Color.LightSkyBlue;

        #region BInfoBar
        /// <summary>
        /// Начальный цвет градиента интерактивного информационного экрана
        /// </summary>
        public static readonly Color InfoBarForeColor1 = Color.Orange;

        /// <summary>
        /// Конечный цвет градиента интерактивного информационного экрана
        /// </summary>
        public static readonly Color InfoBarForeColor2 = Color.LightYellow;

        /// <summary>
        /// Шрифт текста  интерактивного информационного экрана
        /// </summary>
        public static readonly Font InfoBarFont =
            new Font("Tahoma", 8, FontStyle.Bold);
        #endregion

        #region BGradientPanel
        /// <summary>
        /// Начальный цвет градиента фона экрана по-умолчанию
        /// </summary>
        public static readonly Color TypicalScreenBackColor1 = Color.LightBlue;
        
        /// <summary>
        /// Конечный цвет градиента фона экрана по-умолчанию
        /// </summary>
        public static readonly Color TypicalScreenBackColor2 = Color.Azure;
        #endregion

        #region BList
        /// <summary>
        /// Начальный цвет градиента элемента списка
        /// </summary>
        public static readonly Color BListItemColor1 = Color.Azure;

        /// <summary>
        /// Конечный цвет градиента элемента списка
        /// </summary>
        public static readonly Color BListItemColor2 = Color.LightBlue;

        /// <summary>
        /// Начальный цвет градиента выделенного элемента списка
        /// </summary>
        public static readonly Color BListSelectedItemColor1 = Color.LightYellow;

        /// <summary>
        /// Конечный цвет градиента выделенного элемента списка
        /// </summary>
        public static readonly Color BListSelectedItemColor2 = Color.Orange;
        #endregion

        #region BPopupMenu
        /// <summary>
        /// Начальный цвет градиента элемента попап-меню
        /// </summary>
        public static readonly Color BPopupMenuItemColor1 = Color.LightGreen;

        /// <summary>
        /// Конечный цвет градиента элемента попап-меню
        /// </summary>
        public static readonly Color BPopupMenuItemColor2 = Color.PaleGreen;

        /// <summary>
        /// Начальный цвет градиента выделенного элемента попап-меню
        /// </summary>
        public static readonly Color BPopupMenuItemSelectedColor1 = BListSelectedItemColor1;

        /// <summary>
        /// Конечный цвет градиента выделенного элемента попап-меню
        /// </summary>
        public static readonly Color BPopupMenuItemSelectedColor2 = BListSelectedItemColor2;

        #endregion

        /// <summary>
        /// Цвет начального градиента в состоянии фона
        /// </summary>
        public static readonly Color BackgroundColor1 = Color.SkyBlue;

        /// <summary>
        /// Цвет конечного градиента в состоянии фона
        /// </summary>
        public static readonly Color BackgroundColor2 = Color.LemonChiffon;

        /// <summary>
        /// Initial values are written straight to the fields, bypassing the setters, so type
        /// initialisation never calls ScreenManager.RefreshScreens.
        /// </summary>
        private static bool canFillGradient = true;

        /// <summary>
        /// The two flags are kept independently: this class never turns FillGradient off when
        /// CanFillGradient becomes false, and changing one leaves the other as it was.
        /// </summary>
        private static bool fillGradient = true;
    }


}
