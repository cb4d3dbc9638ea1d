namespace IXTADOR.Net
{
    /// <summary>
    /// это состояние не связано с состонием протокола, сетевая операция может
    /// иметь состояние "Окончена", а транзакция по протоколу провалиться
    /// </summary>
    public enum NetworkStatus
    {
        /// <summary>
        /// Cold is first, so it is the enum's default value.
        /// </summary>
        Cold,
        WormUp,
        Prepare,
        Send,
        Receive,
        Parse,
        CloseConnection,
        Finish,
        Cancel
    }
}
