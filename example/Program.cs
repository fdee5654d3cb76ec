// Stands in for the compiler host, which is not in this repo: it creates the core, binds one
// language and writes the C runtime, as the host does before it compiles a program.
using System;
using System.IO;
using System.Linq;
using RuntimeCore;
using RuntimeCore.Crypto;

if (args.Length != 2) { Console.Error.WriteLine("usage: dotnet run --project example -- LANGUAGE OUTPUT.c"); return 2; }
IRuntimeCore core = new CryptoRuntimeCore();
Console.WriteLine($"{core.Definition.Name}: {core.Definition.Description}");
if (!core.LanguageBindings.TryGetValue(args[0], out var define)) {
    Console.Error.WriteLine($"Unknown language '{args[0]}'; known: {string.Join(", ", core.Definition.Languages)}.");
    return 1;
}
var binding = define();
foreach (var type in binding.Types) Console.WriteLine($"type {type.Name} = {type.CType}");
foreach (var member in binding.Members)
    Console.WriteLine($"{member.Name}({string.Join(", ", member.Parameters.Select(p => $"{p.Name}: {p.Type}"))}): {member.ReturnType} -> {member.Target}  // {member.Documentation}");
File.WriteAllText(args[1], core.GetSourceTemplate(new RuntimeCoreContext()));
Console.WriteLine($"C runtime written to {Path.GetFullPath(args[1])}");
return 0;
