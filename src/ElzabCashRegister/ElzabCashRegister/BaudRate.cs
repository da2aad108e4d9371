namespace Brarovo.Front.Api.ElzabCashRegister.ElzabCashRegister
{
    /// <summary>
    /// Скорость передачи данных
    /// </summary>
    enum BaudRate : int
    {
        /// <summary>
        /// 4800 бод
        /// </summary>
        ebr4800 = 1,
        /// <summary>
        /// 9600 бод
        /// </summary>
        ebr9600 = 2,
        /// <summary>
        /// 19200 бод
        /// </summary>
        ebr19200 = 3,
        /// <summary>
        /// 38400 бод
        /// </summary>
        ebr38400 = 4,
        /// <summary>
        /// 57600 бод
        /// </summary>
        ebr57600 = 5,
        /// <summary>
        /// 115200 бод
        /// </summary>
        ebr115200 = 6
    }
}
