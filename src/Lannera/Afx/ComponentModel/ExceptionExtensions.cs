namespace Lannera.Afx.ComponentModel
{
    using System;
    using System.Collections.Generic;

    public static class ExceptionExtensions
    {
        /// <summary>
        /// The messages of the exception and of every inner exception, outermost first.
        /// </summary>
        public static string ToStringComplete(this Exception exception)
        {
            var messages = new List<string>();
            for (var current = exception; current != null; current = current.InnerException)
            {
                messages.Add(current.Message);
            }

            return string.Join(" --> ", messages);
        }
    }
}
