/*
 * Delegate shape for passing a method together with its call arguments.
 */
using System;

namespace WelneTro.Communication
{
    public delegate void AsyncProcessCommCallBack(Delegate method, params object[] args);
}
