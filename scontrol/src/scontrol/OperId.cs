namespace scontrol
{
    /// <summary>
    /// Values are implicit, 0 to 3, so inserting or reordering members renumbers them.
    /// </summary>
    enum OperId
    {
        /// <summary>
        /// Запуск.
        /// </summary>
        Start,

        /// <summary>
        /// Зупинка.
        /// </summary>
        Stop,

        /// <summary>
        /// Запуск із встановленням облікового запису.
        /// </summary>
        StartAc,

        /// <summary>
        /// Для каталогу встановлює повний доступ для всіх.
        /// </summary>
        SetEveryoneAccess

    }
}
