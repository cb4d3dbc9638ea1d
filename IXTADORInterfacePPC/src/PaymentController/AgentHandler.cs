using IXTADOR.Basics;

namespace IXTADOR.Interface.PPC.PaymentController
{
    /// <summary>
    /// Метод, инкапсулирующий функциональность
    /// обработчика события выбора провайдера
    /// </summary>
    /// <param name="provider">Экземпляр провайдера, нуждающийся в обработке события</param>
    public delegate void ProviderHandler(Provider provider);

    /// <summary>
    /// Метод, инкапсулирующий функциональность
    /// обработчика события инициализации платежа
    /// </summary>
    /// <param name="payment">Экземпляр платежа, нуждающийся в обработке события</param>
    public delegate void PaymentHandler(PaymentBase payment);
}
