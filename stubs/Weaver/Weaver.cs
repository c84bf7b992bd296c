// Build-time tool of the stand-in for the networking package's RPC post-processing: after the
// game's assembly is compiled, it inserts at the start of each [Rpc] method
//     if (!Unity.Netcode.NetworkSession.ShouldRun(this, sendTo, invokePermission[, ref rpcParams])) return;
// so the body runs only on the peers the attribute names. A method already woven is left alone.
// Usage: Weaver <assembly> <folder to resolve references in>...
using System;
using System.IO;
using System.Linq;

using Mono.Cecil;
using Mono.Cecil.Cil;

public static class Weaver
{
    public static int Main(string[] args)
    {
        string path = args[0];
        string pdb = Path.ChangeExtension(path, ".pdb");
        DefaultAssemblyResolver resolver = new DefaultAssemblyResolver();
        foreach (string folder in args.Skip(1))
        {
            resolver.AddSearchDirectory(folder);
        }
        ReaderParameters reading = new ReaderParameters { AssemblyResolver = resolver, ReadSymbols = File.Exists(pdb) };
        if (reading.ReadSymbols)
        {
            reading.SymbolStream = new MemoryStream(File.ReadAllBytes(pdb));
        }
        using AssemblyDefinition assembly = AssemblyDefinition.ReadAssembly(new MemoryStream(File.ReadAllBytes(path)), reading);
        ModuleDefinition module = assembly.MainModule;
        int woven = 0;
        foreach (MethodDefinition method in module.GetTypes().SelectMany(type => type.Methods).ToArray())
        {
            CustomAttribute rpc = method.CustomAttributes.FirstOrDefault(a => a.AttributeType.FullName == "Unity.Netcode.RpcAttribute");
            if (rpc != null && method.HasBody && !IsWoven(method))
            {
                Weave(module, method, rpc);
                woven++;
            }
        }
        if (woven > 0)
        {
            assembly.Write(path, new WriterParameters { WriteSymbols = reading.ReadSymbols });
        }
        Console.WriteLine($"Weaver: {woven} RPC methods woven in {Path.GetFileName(path)}");
        return 0;
    }

    private static bool IsWoven(MethodDefinition method)
    {
        return method.Body.Instructions.Any(i => i.Operand is MethodReference m && m.Name == "ShouldRun" && m.DeclaringType.Name == "NetworkSession");
    }

    private static void Weave(ModuleDefinition module, MethodDefinition method, CustomAttribute rpc)
    {
        int sendTo = Convert.ToInt32(rpc.ConstructorArguments[0].Value);
        CustomAttributeNamedArgument permission = rpc.Properties.FirstOrDefault(p => p.Name == "InvokePermission");
        int invokePermission = permission.Name == null ? -1 : Convert.ToInt32(permission.Argument.Value);
        IMetadataScope stubs = rpc.AttributeType.Scope;
        TypeReference behaviour = new TypeReference("Unity.Netcode", "NetworkBehaviour", module, stubs);
        TypeReference session = new TypeReference("Unity.Netcode", "NetworkSession", module, stubs);
        MethodReference shouldRun = new MethodReference("ShouldRun", module.TypeSystem.Boolean, session);
        shouldRun.Parameters.Add(new ParameterDefinition(behaviour));
        shouldRun.Parameters.Add(new ParameterDefinition(module.TypeSystem.Int32));
        shouldRun.Parameters.Add(new ParameterDefinition(module.TypeSystem.Int32));
        ParameterDefinition rpcParams = method.Parameters.FirstOrDefault(p => p.ParameterType.FullName == "Unity.Netcode.RpcParams");
        if (rpcParams != null)
        {
            shouldRun.Parameters.Add(new ParameterDefinition(new ByReferenceType(rpcParams.ParameterType)));
        }

        ILProcessor il = method.Body.GetILProcessor();
        Instruction body = method.Body.Instructions[0];
        Instruction[] check =
        {
            il.Create(OpCodes.Ldarg_0),
            il.Create(OpCodes.Ldc_I4, sendTo),
            il.Create(OpCodes.Ldc_I4, invokePermission),
            rpcParams != null ? il.Create(OpCodes.Ldarga, rpcParams) : il.Create(OpCodes.Nop),
            il.Create(OpCodes.Call, shouldRun),
            il.Create(OpCodes.Brtrue, body),
            il.Create(OpCodes.Ret),
        };
        foreach (Instruction instruction in check)
        {
            il.InsertBefore(body, instruction);
        }
    }
}
