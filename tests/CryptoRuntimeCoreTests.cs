/*
 * Tests a cryptography runtime core in two ways: by checking that its published definition agrees
 * with its language bindings, and by appending a C main to the generated C source, compiling it
 * with the machine's cc and comparing the printed output with .NET's own hash and encoding
 * results. All C tests go through RunC, which needs cc on the path and fails the test on any
 * non-zero exit.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Xunit;

namespace RuntimeCore.Crypto.Tests;

public sealed class CryptoRuntimeCoreTests {
    /// <summary>
    /// A single shared core serves every test, which only reads its definition and asks it for
    /// bindings.
    /// </summary>
    private static readonly IRuntimeCore Core = new CryptoRuntimeCore();

    [Fact]
    public void Definition_ListsTheBoundLanguagesAndTheirDefinedExports() {
        var definition = Core.Definition;
        Assert.Equal(("crypto", "Cryptography"), (definition.Id, definition.Name));
        // The order of Languages is checked here, but the next two lines sort the keys because
        // dictionary key order is not fixed.
        Assert.Equal(["basic", "c", "pascal", "plm-bounded", "modula-2-bounded", "ratfor-c11", "awk-bounded"], definition.Languages);
        Assert.Equal(definition.Languages.Order(), Core.LanguageBindings.Keys.Order());
        Assert.Equal(definition.Languages.Order(), Core.DefineLanguageBindings().Keys.Order());
        // LanguageExports is looked up as "C" and "BASIC" here and by the lowercase ids in the
        // loop below, so these lookups rely on both spellings resolving.
        Assert.Equal(definition.Functions, definition.LanguageExports["C"]);
        Assert.Equal(10, definition.LanguageExports["BASIC"].Count);
        foreach (var language in definition.Languages) {
            var exports = definition.LanguageExports[language];
            // basic and pascal export 10 functions and every other language exports 25; each
            // export must be the Target of some member, though a binding may have extra members.
            Assert.Equal(language is "basic" or "pascal" ? 10 : 25, exports.Count);
            var targets = Core.LanguageBindings[language]().Members.Select(member => member.Target).ToHashSet();
            Assert.All(exports, function => Assert.Contains(function, targets));
        }
        var template = Core.GetSourceTemplate(new RuntimeCoreContext());
        // Each published function must be a static definition starting a line: newline, "static",
        // a return type without parentheses or newlines, then the name and "(".
        Assert.All(definition.Functions, function => Assert.Matches($@"\nstatic [^(\n]*\b{function}\(", template));
    }

    [Fact]
    public void Bindings_NameAndTypeEachMemberForTheLanguage() {
        // Each call to a factory, or to DefineLanguageBindings, must build a new binding object
        // rather than hand back a cached one.
        Assert.NotSame(Core.LanguageBindings["basic"](), Core.LanguageBindings["basic"]());
        Assert.NotSame(Core.DefineLanguageBindings()["c"], Core.DefineLanguageBindings()["c"]);
        // Upper-case "BASIC" must find the "basic" binding, so this lookup ignores case.
        var basic = Core.LanguageBindings["BASIC"]();
        Assert.Equal(10, basic.Members.Count);
        var sha256 = Assert.Single(basic.Members, member => member.Name == "SHA256$");
        Assert.Equal((RuntimeLanguageMemberKind.Function, "rb_crypto_sha256_text", "String"), (sha256.Kind, sha256.Target, sha256.ReturnType));
        Assert.Equal([new RuntimeLanguageParameter("text", "String")], sha256.Parameters);
        Assert.Equal("Integer", Assert.Single(basic.Members, member => member.Name == "CRC32").ReturnType);
        var modula = Core.DefineLanguageBindings()["modula-2-bounded"];
        Assert.Equal(25, modula.Members.Count);
        Assert.Contains(new RuntimeLanguageType("ARRAY OF CHAR", "char *"), modula.Types);
        var decode = Assert.Single(modula.Members, member => member.Target == "rb_crypto_base64_decode");
        Assert.Equal(("Boolean", "CARDINAL *"), (decode.ReturnType, decode.Parameters.Single(parameter => parameter.Name == "written").Type));
        Assert.Equal("uint64_t", Assert.Single(modula.Members, member => member.Name == "rb_hash_fnv1a64").ReturnType);
    }

    [Fact]
    public void Template_ComputesDigestsAndEncodingsAcrossPaddingEdges() {
        // 55/56 and 111/112 are where SHA padding spills into a second 64-byte or 128-byte block,
        // and 0 to 3 cover every base64 remainder.
        int[] lengths = [0, 1, 2, 3, 55, 56, 63, 64, 111, 112, 127, 128, 129];
        // out holds 300 chars, enough for the longest result: hex of 129 bytes is 258 chars plus
        // the terminator.
        var output = RunC($$"""
int main(void) {
    static const size_t lengths[] = { {{string.Join(", ", lengths)}} };
    int (*const encoders[])(const unsigned char *, size_t, char *, size_t) = { rb_crypto_sha1, rb_crypto_sha256, rb_crypto_sha384, rb_crypto_sha512, rb_crypto_base64_encode, rb_crypto_hex_encode };
    unsigned char input[129], back[129]; char out[300]; size_t written;
    for (size_t k = 0; k < sizeof lengths / sizeof *lengths; ++k) {
        size_t length = lengths[k]; for (size_t i = 0; i < length; ++i) input[i] = (unsigned char)(i * 31u + length);
        for (size_t f = 0; f < 6u; ++f) { int ok = encoders[f](input, length, out, sizeof out); printf("%d%s ", ok, out); }
        rb_crypto_base64_encode(input, length, out, sizeof out); printf("%d", rb_crypto_base64_decode(out, back, sizeof back, &written) && written == length && !memcmp(back, input, length));
        rb_crypto_hex_encode(input, length, out, sizeof out); printf("%d\n", rb_crypto_hex_decode(out, back, sizeof back, &written) && written == length && !memcmp(back, input, length));
    }
    printf("%s\n", rb_crypto_sha224_text("abc")); printf("%s\n", rb_crypto_sha224_text("abcdbcdecdefdefgefghfghighijhijkijkljklmklmnlmnomnopnopq"));
    printf("%08x %08x %016llx %016llx\n", (unsigned)rb_crypto_crc32_text("123456789"), (unsigned)rb_hash_crc32("123456789"), (unsigned long long)rb_hash_fnv1a64(""), (unsigned long long)rb_hash_fnv1a64("a"));
    printf("%s %s %s %s %s %s %s %s\n", rb_crypto_sha1_text("abc"), rb_crypto_sha256_text("abc"), rb_crypto_sha384_text("abc"), rb_crypto_sha512_text("abc"),
        rb_crypto_base64_text("hello"), rb_crypto_base64_decode_text("aGVsbG8="), rb_crypto_hex_text("hello"), rb_crypto_hex_decode_text("68656c6c6f"));
    printf("%s %s %s\n", rb_hash_sha256_hex("abc"), rb_base64_encode("hello"), rb_base64_decode("aGVsbG8="));
    return 0;
}
""");
        static string Hex(byte[] bytes) => Convert.ToHexStringLower(bytes);
        var expected = new StringBuilder();
        foreach (var length in lengths) {
            // This is the same fill as the C loop, truncated to a byte like unsigned char; for
            // length 3 the bytes are 3, 34, 65.
            var input = Enumerable.Range(0, length).Select(i => (byte)(i * 31 + length)).ToArray();
            string[] results = [Hex(SHA1.HashData(input)), Hex(SHA256.HashData(input)), Hex(SHA384.HashData(input)), Hex(SHA512.HashData(input)), Convert.ToBase64String(input), Hex(input)];
            // Each encoder prints "1", its text and a space, and the base64 and hex round-trip
            // checks print "11" before the newline.
            expected.Append(string.Concat(results.Select(result => $"1{result} "))).Append("11\n");
        }
        var abc = "abc"u8.ToArray();
        // The first lines are fixed hex strings, and both CRC functions must print the same value;
        // the lines after them are recomputed from "abc" with .NET's SHA classes.
        expected.Append("23097d223405d8228642a477bda255b32aadbce4bda0b3f7e36c9da7\n75388b16512776cc5dba5da1fd890150b0c6455cb4f58b1952522525\n")
            .Append("cbf43926 cbf43926 cbf29ce484222325 af63dc4c8601ec8c\n")
            .Append($"{Hex(SHA1.HashData(abc))} {Hex(SHA256.HashData(abc))} {Hex(SHA384.HashData(abc))} {Hex(SHA512.HashData(abc))} aGVsbG8= hello 68656c6c6f hello\n")
            .Append($"{Hex(SHA256.HashData(abc))} aGVsbG8= hello\n");
        // The whole stdout is compared exactly, so any stray printing from the C code fails the
        // test.
        Assert.Equal(expected.ToString(), output);
    }

    [Fact]
    public void Template_RejectsBadInputAndSmallBuffersWithZeroAndEmptyText() {
        // Every call must fail: malformed or unpadded text, bad hex, and output buffers one byte
        // short of the text plus its terminator (base64 of 3 bytes needs 5, SHA-1 hex needs 41).
        // big holds 6999 'a's, whose 9332-char base64 text must come back empty.
        var output = RunC("""
int main(void) {
    unsigned char bytes[8] = "abc"; char out[129]; size_t written = 0; static char big[7000]; memset(big, 'a', sizeof big - 1u);
    printf("%d%d%d%d %d%d%d %d%d %d%d%d%d%d\n",
        rb_crypto_base64_decode("QUJ", bytes, sizeof bytes, &written), rb_crypto_base64_decode("QR==", bytes, sizeof bytes, &written),
        rb_crypto_base64_decode("QU*D", bytes, sizeof bytes, &written), rb_crypto_base64_decode("QUJD", bytes, 2, &written),
        rb_crypto_hex_decode("abc", bytes, sizeof bytes, &written), rb_crypto_hex_decode("zz", bytes, sizeof bytes, &written), rb_crypto_hex_decode("abcd", bytes, 1, &written),
        rb_crypto_base64_encode(bytes, 3, out, 4), rb_crypto_hex_encode(bytes, 3, out, 6),
        rb_crypto_sha1(bytes, 3, out, 40), rb_crypto_sha224(bytes, 3, out, 56), rb_crypto_sha256(bytes, 3, out, 64), rb_crypto_sha384(bytes, 3, out, 96), rb_crypto_sha512(bytes, 3, out, 128));
    printf("[%s][%s][%s][%s][%s]\n", rb_crypto_base64_decode_text("QR=="), rb_base64_decode("QUJ"), rb_crypto_hex_decode_text("abc"), rb_crypto_hex_decode_text("zz"), rb_crypto_base64_text(big));
    return 0;
}
""");
        // Fourteen failing calls print 0, grouped as in the format, and the five text calls print
        // empty strings.
        Assert.Equal("0000 000 00 00000\n[][][][][]\n", output);
    }

    /// <summary>Compiles the template with the given main using the machine's cc, runs it and returns what it printed.</summary>
    private static string RunC(string main) {
        // Each run gets its own temporary directory, so tests running at once don't overwrite each
        // other's files.
        var directory = Directory.CreateTempSubdirectory().FullName;
        var source = Path.Combine(directory, "test.c");
        var program = Path.Combine(directory, "test");
        File.WriteAllText(source, Core.GetSourceTemplate(new RuntimeCoreContext()) + "\n#include <stdio.h>\n" + main);
        // Run asserts a zero exit, so a compile error fails the test before the program runs.
        Run("cc", "-o", program, source);
        return Run(program);
    }

    private static string Run(string file, params string[] arguments) {
        // Only stdout is redirected and it is read to the end before waiting, so a full pipe
        // cannot stall the child.
        using var process = Process.Start(new ProcessStartInfo(file, arguments) { RedirectStandardOutput = true })!;
        var output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        Assert.Equal(0, process.ExitCode);
        return output;
    }
}
