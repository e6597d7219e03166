using System;

namespace ZALRIVO.CS.PcdWebServerSim
{
    /// <summary>
    /// Базовый класс для команд
    /// </summary>
    public abstract class Command
    {
        /// <summary>
        /// Валидация логических свойств
        /// </summary>
        /// <param name="iQuery">параметры в строке запроса</param>
        public abstract void Create(string iQuery);
        /// <summary>
        /// Наименование команды
        /// </summary>
        /// <returns>наименование команды</returns>
        protected abstract string GetName();
        /// <summary>
        /// Выполнить команду
        /// </summary>
        /// <param name="iStation">Исполняющая станция</param>
        /// <returns>результат выполнения команды</returns>
        public abstract string Execute(Station iStation);
        /// <summary>
        /// Проверка прав на выполнение команды
        /// </summary>
        /// <param name="iStation">станция</param>
        /// <returns>true - имеет права на выполнение команды</returns>
        public abstract bool Verify(Station iStation);
        /// <summary>
        /// Сгенерировать исключение ответа
        /// </summary>
        /// <param name="iMessage">формат сообщения</param>
        protected void ThrowResponseException(string iMessage, params object[] iArgs)
        {
            // iMessage is a format string, so literal braces in it must be doubled; otherwise
            // string.Format throws FormatException instead of the response exception. The "Command
            // <name>:" prefix names the failing command.
            string cMessage = "Command " + GetName() + ":" + string.Format(iMessage, iArgs);
            throw new EResponseException(cMessage);
        }
        /// <summary>
        /// Only the wrapped exception's Message is kept. Its type, stack trace and inner exceptions
        /// are not passed on.
        /// </summary>
        protected void ThrowResponseException(Exception iException)
        {
            string cMessage = "Command " + GetName() + ":" + iException.Message;
            throw new EResponseException(cMessage);
        }
    }
}
