/*
 * The utilities' own error type, built from a message string only.
 */
using System;

namespace Evvonex.Base.Utils
{
    /// <summary>
    /// 工具类异常
    /// </summary>
    public class BfException : Exception
    {
        public BfException(string message) : base(message)
        {
        }
    }
}
