/*
 * Declares the delegate signature for handlers that receive InsertReactEventArgs.
 */
using System;

namespace BelneLia.BatchPlus.Xml
{
    public delegate void InsertReactEventHandler(Object sender, InsertReactEventArgs args);
}
