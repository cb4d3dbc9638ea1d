namespace IXTADOR.Interface.PPC
{
    /// <summary>
    /// Метод, обрабатывающий событие завершения
    /// </summary>
    /// <param name="sender">Источник события</param>
    /// <param name="h">Параметры события</param>
    public delegate void CompleteEventHandler(object sender, CompleteEventArgs h);
}
