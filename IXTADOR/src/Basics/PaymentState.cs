using IXTADOR.Core;

namespace IXTADOR.Basics
{
	/// <summary>
	/// текущее состояние платежа
	/// </summary>
	public enum PaymentState
	{
		/// <summary>
		/// WaitSms is first, so an unset PaymentState defaults to it, not to NotProcessed.
		/// </summary>
		WaitSms,
		WaitCall,
		/// <summary>
		/// платеж не проводился
		/// </summary>
		NotProcessed, 
		/// <summary>
		/// платеж еще проводится
		/// </summary>
		Processing, 
		/// <summary>
		/// платеж проведен(смотрите ResultCode)
		/// </summary>
		Payed, 
		/// <summary>
		/// ошибка протокола при проведении платежа
		/// </summary>
		Fail
	}
}
