using IXTADOR.Basics;
using IXTADOR.Core;
using IXTADOR.Net;
namespace IXTADOR.Interface.PPC.PaymentController
{
    /// <summary>
    /// Static controller for the favourites screens. It holds one FavoritesView and the favourite
    /// currently being paid, so only one payment flow runs at a time.
    /// </summary>
    public class ViewsController
    {
        /// <summary>
        /// Обычный запуск программы
        /// </summary>
        public static void StartNormal()
        {
            // если view избранного не создано, то создать
            if (favoritesView == null)
            {
                // создаём view избранного
                favoritesView = Create();

                // если не получилось - отменяем загрузку
                if (favoritesView == null)
                    return;

                // назначаем хэндлеры событий базовому view избранного
                favoritesView.EditFavorite += new PaymentHandler(OnEditFavorite);
                // Handlers are attached only when the view is first created, so repeated calls to
                // StartNormal never attach the same handler twice.
                favoritesView.PayFavorite += new PaymentHandler(OnPayFavorite);
                favoritesView.RemoveFavorite += new PaymentHandler(OnRemoveFavorite);
                favoritesView.NewFavorite += new System.EventHandler(OnNewFavorite);
                
            }
            // Clears the previously chosen favourite so a new session never starts with a stale
            // payment.
            favorite = null;

            // загружаем избранное
            ScreenManager.GoForward(favoritesView);

        }

        /// <summary>
        /// Created once and reused; it stays null while Create keeps failing, and the next
        /// StartNormal call tries again.
        /// </summary>
        static FavoritesView favoritesView;

        /// <summary>
        /// Выбранный избранный платёж
        /// </summary>
        static FavoritePayment favorite;

        /// <summary>
        /// Создаёт views избранного
        /// </summary>
        /// <returns></returns>
        public static FavoritesView Create()
        {
            // признак того, что операция произведена успешно
            bool ok = false;

            // если не содержатся провайдеры
            if (IXTADOR.Core.Global.Providers.Count == 0)
            {
                // то загружаем провайдеров
                ok = LoadAllProviders();

                // если не удалось загрузить всех провайдеров
                if (!ok)
                    // то отменяем загрузку
                    return null;
            }

            // если избранные платежи ещё не были загружены
            if (!IXTADOR.Core.Global.Favorites.AlreadyLoaded)
            {
                // Загружаем избранное
                ok = LoadFavorites();

                // если не удалось загрузить избранное
                if (!ok)
                    // то выходим
                    return null;
            }

            // если есть неизвестные платежи
            if (IXTADOR.Core.Global.Favorites.UnknownFavorites != null)
            {
                // загружаем провайдеров заново
                ok = LoadAllProviders();

                // если не удалось загрузить провайдеров
                if (!ok)
                    // то выходим
                    return null;
            }
            // создаём view
            return new FavoritesView();
        }

        /// <summary>
        /// Загрузка провайдеров
        /// </summary>
        /// <returns>Создался ли список провайдеров</returns>
        static bool LoadAllProviders()
        {
            // The result is read after GetServerProviders returns, so this relies on the callback
            // having run by then (the progress handler shows a modal wait screen). If the callback
            // never runs, the method returns false.
            bool ok = false;
            // Set before the request and passed on below, so the request always runs with
            // showSharedRegion true.
            IXTADOR.Core.Global.User.Config.showSharedRegion = true;
            ProviderTree ptree = new ProviderTree();
            ptree.GetServerProviders
                (handler: new IXTADOR.Core.ProgressDelegate(ScreenManager.ShowModalWaitScreen),
                proto: (o, pe) => 
                    {
                        // Success needs both a succeeded protocol state and a result code of 0.
                        // Any other combination counts as a failure and shows the server message.
                        if (pe.ProtocolState == ProtocolState.OK && pe.ResultCode == 0)
                        {
                            // The global tree is replaced only on success, so a failed reload
                            // keeps the providers that were already loaded.
                            IXTADOR.Core.Global.Providers = ptree;
                            IXTADOR.Core.Storage.Save(IXTADOR.Core.Global.Providers);
                            ok = true;
                            return;
                        }
                        //  провера на ошибки:

                        ok = false;
                        ScreenManager.ShowMessageBox(pe.Message);
                    },
                regionShared: IXTADOR.Core.Global.User.Config.showSharedRegion);

            return ok;
        }

        /// <summary>
        /// Загрузка избранного
        /// </summary>
        /// <returns>Загружено ли избранное</returns>
        static bool LoadFavorites()
        {
            // As in LoadAllProviders, the flag is set inside the callback and read once the
            // request call returns.
            bool ok = false;
            IXTADOR.Basics.FavoriteList flist = new IXTADOR.Basics.FavoriteList();
            flist.GetFavoritesFromServer
                (
                handler: new IXTADOR.Core.ProgressDelegate(ScreenManager.ShowModalWaitScreen),
                proto: (o, pe) =>
                    {
                        // The global list is replaced only on success, so a failed load leaves
                        // AlreadyLoaded false and the next Create retries.
                        if (pe.ProtocolState == ProtocolState.OK && pe.ResultCode == 0)
                        {
                            // передаём ответ
                            IXTADOR.Core.Global.Favorites = flist;
                            // сохраняем

                            IXTADOR.Core.Storage.Save(IXTADOR.Core.Global.Favorites);
                            // подтверждаем
                            ok = true;
                            return;
                        }

                        // показываем ошибку
                        ok = false;
                        ScreenManager.ShowMessageBox(pe.Message);
                    }
                );

            return ok;
        }

        /// <summary>
        /// обработчик события "платить избранное"
        /// </summary>
        /// <param name="payment">избранный платёж</param>
        static void OnPayFavorite(PaymentBase payment)
        {
            // сохраняем выбранный платёж
            favorite = (FavoritePayment)payment;
            // создаём окно оплаты
            fpayView_Create(null, System.EventArgs.Empty);
        }

        /// <summary>
        /// обработчик события создания окна оплаты
        /// </summary>
        static void fpayView_Create(object sender, System.EventArgs e)
        {
            // Reads the static favourite, so OnPayFavorite must set it before this runs.
            FavoritePayView view = new FavoritePayView(favorite);
            ScreenManager.MoveForward(view);
            // присоединяем обработчик на завершение пользовательского ввода
            view.CompleteEdit += new System.EventHandler(fpayView_CompleteEdit);
        }

        /// <summary>
        /// обработчик события "закончен пользовательский ввод"
        /// </summary>
        static void fpayView_CompleteEdit(object sender, System.EventArgs e)
        {
            // создаём окно представления оплаты
            SubmitPayment spview = new SubmitPayment(favorite);
            // переходим в него
            ScreenManager.MoveForward(spview);
            // назначаем обработчик кнопок "отмена" и "подтвердить"
            spview.Accept += (o, ea) => { Pay(); };
        }

        /// <summary>
        /// Проведение платежа
        /// </summary>
        static void Pay()
        {
            // создаём список платежей
            PaymentList pl = new PaymentList();
            // добавляем в нему наш избранный
            pl.Add(favorite);
            // отправляем на сервер, наш список
            pl.Pay(handler: new IXTADOR.Core.ProgressDelegate(ScreenManager.ShowModalWaitScreenUncancellable),
                   proto: (obj, pe) =>
                    {
                        // проверяем результат
                        if (pe.ResultCode == 0 && pe.ProtocolState == ProtocolState.OK)
                        {
                            // The request can succeed as a whole while the payment itself is
                            // refused; the favourite's own ResultCode tells the two apart.
                            if (favorite.ResultCode == 0)
                                ScreenManager.GoForward(new SuccessPayment { Text = "Платеж отправлен!" });
                            else
                            {
                                // ResultValue is added to the message text and is shown to the
                                // user as the reason for the refusal.
                                ScreenManager.ShowMessageBox("Платеж не отправлен. " + favorite.ResultValue);
                            }
                        }
                        else
                            ScreenManager.ShowMessageBox(pe.Message);
                    }
                );
        }

        /// <summary>
        /// обработчик события Edit
        /// </summary>
        static void OnEditFavorite(PaymentBase payment)
        {
            // The cast expects every payment raised by the favourites view to be a
            // FavoritePayment; any other type throws here.
            FavoriteEditor view = new FavoriteEditor((FavoritePayment)payment);
            ScreenManager.GoForward(view);
            // A new handler is attached to each newly created editor, so handlers do not pile up
            // across edits.
            view.CompleteEdit += (o, ea) =>
                {
                    // отсылаем на сервер
                    IXTADOR.Core.Global.Favorites.AddFavoritesToServer
                        (handler: new IXTADOR.Core.ProgressDelegate(ScreenManager.ShowModalWaitScreen),
                        proto: (obj, pe) =>
                        {
                            // закрываем окно редактирования
                            ScreenManager.GoBack();
                            // показываем результат
                            ScreenManager.ShowMessageBox(pe.Message);

                            // The favourites are saved and the list refreshed whatever the server
                            // result was, unlike the add flow in OnNewFavorite.
                            IXTADOR.Core.Storage.Save(IXTADOR.Core.Global.Favorites);

                            favoritesView.RefreshList();                
                        }
                        , favorites: new FavoritePayment[] { (FavoritePayment)view.EditedPayment });
                };
        }

        /// <summary>
        /// обработчик события Remove - удаление платежа
        /// </summary>
        static void OnRemoveFavorite(PaymentBase payment)
        {
            // удаляем платёж на сервере
            FavoritePayment[] favs = new FavoritePayment[] { (FavoritePayment)payment };
            // The list is refreshed by the favourites view after this call. The callback saves the
            // global list when the removal succeeded and shows the message when it failed.
            IXTADOR.Core.Global.Favorites.RemoveFavoritesFromServer
                (handler: new IXTADOR.Core.ProgressDelegate(ScreenManager.ShowModalWaitScreen),
                proto: (o, pe) => 
                {
                    if (pe.ProtocolState == ProtocolState.OK && pe.ResultCode == 0)
                        IXTADOR.Core.Storage.Save(IXTADOR.Core.Global.Favorites);
                    else
                        ScreenManager.ShowMessageBox(pe.Message);
                },
                favorites: favs);
        }

        /// <summary>
        /// Создание нового favorite
        /// </summary>
        static void OnNewFavorite(object sender, System.EventArgs e)
        {
            // The provider tree is one shared instance; its handler is replaced each time, so only
            // the latest new-favourite flow reacts to a selection.
            ProvidersTreeView.Instance.ProviderSelectedHandler = (prov, ea) =>
                {
                    // если выбранный объект - null, то выходим
                    if (prov == null)
                        return;

                    // если выбранный объект не является поставщиком, то выходим
                    if (!(prov is Provider))
                        return;

                    // кастуем
                    Provider selectedProvider = (Provider)prov;

                    // создаём экран редактора избранного с пустыми данными
                    FavoriteEditor editor = new FavoriteEditor(new FavoritePayment(
                        IXTADOR.Core.Global.Providers.DefaultSender,
                        selectedProvider)
                    );
                    // The editor's header is set from here. An empty header makes TypicalScreen
                    // lay out without a title band.
                    editor.HeaderText = "Новая запись";

                    // обрабатываем событие редактирования
                    editor.CompleteEdit += (o, eargs) =>
                    {
                        // получаем отредактированное избранное
                        FavoritePayment favData = (FavoritePayment)editor.EditedPayment;

                        // отсылаем на сервер
                        Global.Favorites.AddFavoritesToServer
                            (handler: new ProgressDelegate(ScreenManager.ShowModalWaitScreen),
                            proto: (obj, pe) =>
                            {
                                // Returns straight to the favourites view, which also drops the
                                // provider tree screen sitting between the two.
                                ScreenManager.GoBack(favoritesView);
                                ScreenManager.ShowMessageBox(pe.Message);

                                // Unlike the edit flow, the list is refreshed and saved only on
                                // full success.
                                if(pe.ProtocolState == ProtocolState .OK && pe.ResultCode == 0)
                                {
                                    favoritesView.RefreshList();
                                    IXTADOR.Core.Storage.Save(IXTADOR.Core.Global.Favorites);
                                }
                                
                            },
                            favorites: new FavoritePayment[] { favData });
                    };

                    // обрабатываем событие "назад"
                    editor.GoBackEvent += (obj, cargs) =>
                        {
                            // Marking the event handled stops OnBack from calling GoBack a second
                            // time.
                            ScreenManager.GoBack();
                            cargs.Handled = true;
                        };

                    // показываем экран редактора избранного
                    ScreenManager.GoForward(editor);

                };
            // Provider selection is handled by the delegate set above.
            ScreenManager.GoForward(ProvidersTreeView.Instance);
        }

    }
}
