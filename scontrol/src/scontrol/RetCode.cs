namespace scontrol
{
    // Код повернення процес.
    internal class RetCode
    {
        /// <summary>
        /// Все ок.
        /// </summary>
        public const int Ok = 0;

        /// <summary>
        /// Щось пішло не так.
        /// </summary>
        public const int Error = 1;

        /// <summary>
        /// Служба або ще щось таке - не знайдено у системі.
        /// </summary>
        public const int NotFound = 2;
    }
}
