/*
 * Attribute holding one Communication value; it can be applied several times to a method or class,
 * and derived classes do not inherit it.
 */
using System;

namespace ZebraDriver
{
    /// <summary>
    /// Custom attribute allowing to describe the communication.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
    public class PrintAttribute : Attribute
    {
        private Communication communication;

        /// <summary>
        /// Public read-write access to the private field, with no validation.
        /// </summary>
        public Communication CommunicationProperty
        {
            get
            {
                return communication;
            }
            set
            {
                communication = value;
            }
        }
    }
}
