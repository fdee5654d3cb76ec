using System;
using System.Collections.Generic;

namespace RuntimeCore;

/// <summary>
/// The contract between a runtime core and its compiler host: the host reads the definition,
/// asks for a language's binding and takes the C source that implements the published functions.
/// </summary>
public interface IRuntimeCore {
    RuntimeCoreDefinition Definition { get; }
    IReadOnlyDictionary<string, Func<RuntimeLanguageBinding>> LanguageBindings { get; }
    IReadOnlyDictionary<string, RuntimeLanguageBinding> DefineLanguageBindings();
    string GetSourceTemplate(RuntimeCoreContext context);
}

/// <summary>
/// What a core publishes: its C functions, the languages it binds and the functions each language
/// exports.
/// </summary>
public sealed record RuntimeCoreDefinition(string Id, string Name, string Description, IReadOnlyList<string> Dependencies, IReadOnlyList<string> Functions,
    bool IsDefault, bool IsExperimental, IReadOnlyList<string> Languages, IReadOnlyDictionary<string, IReadOnlyList<string>> LanguageExports, bool IsDeprecated);

/// <summary>
/// One language's view of a core: the type names it declares and the members it can call.
/// </summary>
public sealed record RuntimeLanguageBinding(string LanguageId, IReadOnlyList<RuntimeLanguageType> Types, IReadOnlyList<RuntimeLanguageMember> Members);

/// <summary>
/// A language's type name and the C type it stands for.
/// </summary>
public sealed record RuntimeLanguageType(string Name, string CType);

/// <summary>
/// A member as the language names and types it, and the C function it calls.
/// </summary>
public sealed record RuntimeLanguageMember(RuntimeLanguageMemberKind Kind, string Name, IReadOnlyList<RuntimeLanguageParameter> Parameters, string ReturnType, string Documentation, string Target);

public enum RuntimeLanguageMemberKind { Function }

public sealed record RuntimeLanguageParameter(string Name, string Type);

/// <summary>
/// What the host hands to GetSourceTemplate.
/// </summary>
public sealed class RuntimeCoreContext;
