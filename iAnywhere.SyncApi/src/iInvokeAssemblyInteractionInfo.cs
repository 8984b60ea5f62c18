/*
 * Names a module by path and id, plus a class and a method. It holds up to four untyped
 * constructor arguments and four untyped method arguments, and carries a settable SyncEventReturn
 * answer.
 */
using System;

namespace iAnywhere.SyncApi
{
    public interface IInvokeAssemblyInteractionInfo
    {
        String ModuleId { get; }
        String ClassId { get; }
        String MethodId { get; }
        String ModulePath { get; }

        Object ConstructorParam1 { get; set; }
        Object ConstructorParam2 { get; set; }
        Object ConstructorParam3 { get; set; }
        Object ConstructorParam4 { get; set; }

        Object MethodParam1 { get; set; }
        Object MethodParam2 { get; set; }
        Object MethodParam3 { get; set; }
        Object MethodParam4 { get; set; }

        SyncEventReturn ReturnValue { get; set; }
    }
}
