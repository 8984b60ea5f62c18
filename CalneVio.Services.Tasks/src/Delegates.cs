/*
 * Declares delegate shapes for parameterless and one- or two-argument actions, exception-handling
 * predicates and cancellation callbacks.
 */
using System;

namespace CalneVio.Services.Tasks
{
    public delegate void Operation();

    public delegate void Operation<in TParam>(TParam param);

    public delegate void Operation<in TParam1, in TParam2>(TParam1 param1, TParam2 param2);

    public delegate bool TaskExceptionDelegate(Exception exception);

    public delegate void TaskCancelDelegate();
}
