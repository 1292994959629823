/*
 * Wraps one value of type T as event data; only the constructor sets it, through the private
 * setter.
 */
namespace BarcodeOCR.Core.Status
{
    using System;

    public class EventArgs<T> : EventArgs
    {
        private T _data;

        public EventArgs(T t)
        {
            Data = t;
        }

        public T Data
        {
            get { return _data; }
            private set { _data = value; }
        }
    }
}
