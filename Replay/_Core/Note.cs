/*
 * Attributes that attach text notes to code. The base class holds the string Value, and each
 * subclass sets it from its constructor: a summary, a note on a named parameter, and a note on an
 * exception that also records the exception Type.
 */
using System;

namespace Replay._Core
{
    public class NoteAttribute : System.Attribute
    {
        /// <summary>
        /// The base constructor leaves this null; only the derived constructors assign it.
        /// </summary>
        protected string m_value;

        public string Value => m_value;

        public NoteAttribute() { }
    }

    public sealed class SummaryAttribute : NoteAttribute
    {
        public SummaryAttribute(string value)
        {
            m_value = value;
        }
    }

    public sealed class ParamAttribute : NoteAttribute
    {
        private string m_name;
        private Type m_type;

        public ParamAttribute(string name, string value)
        {
            m_name = name;
            m_value = value;
        }

        public string Name => m_name;
        public Type Type => m_type;
    }

    public sealed class ExceptionAttribute : NoteAttribute
    {
        private Type m_type;

        public ExceptionAttribute(Type ex_type, string value)
        {
            m_type = ex_type;
            m_value = value;
        }

        public Type Type => m_type;
    }
}
