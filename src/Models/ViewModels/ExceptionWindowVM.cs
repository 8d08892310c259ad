/*
 * Holds an exception and its full type name, both read-only and captured once at construction.
 */
using CalmeRel.Repositories;
using System;

namespace CalmeRel.Models.ViewModels
{
    class ExceptionWindowVM
    {
        public Exception Exception { get; }
        public string ExceptionType { get; }
      

        public ExceptionWindowVM(Exception exc) {
            Exception = exc;
            ExceptionType = exc.GetType().FullName;
        }
    }
}
