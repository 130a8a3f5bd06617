// Stand-in for the OCR.space web API (https://api.ocr.space), which these machines can't reach. It
// answers POST /parse/image as the project's OCR.space client asks it: a multipart "file" with its
// "filetype" (JPG or PDF), "language" ("ger"), "isTable", "OCREngine" and the "apikey" header. The
// text is really read, by Debian's tesseract (PDF pages are first made images by poppler's pdftoppm);
// this stand-in has one engine, so "isTable" and "OCREngine" change nothing and no key is checked.
// Start: dotnet run --project stubs/OcrSpace --urls http://127.0.0.1:<port>
using System.Diagnostics;
using System.Text.Json;

var app = WebApplication.CreateBuilder(args).Build();
var json = new JsonSerializerOptions { PropertyNamingPolicy = null };

app.MapPost("/parse/image", async (HttpRequest request) =>
{
    var stopwatch = Stopwatch.StartNew();
    var form = await request.ReadFormAsync();
    var file = form.Files["file"];
    if (file == null)
        return Results.Json(new { OCRExitCode = 99, IsErroredOnProcessing = true, ErrorMessage = new[] { "No file uploaded or URL provided" } }, json);

    string folder = Directory.CreateTempSubdirectory("ocrspace").FullName;
    try
    {
        string upload = Path.Combine(folder, "upload");
        using (var stream = File.Create(upload))
            await file.CopyToAsync(stream);

        var images = new List<string> { upload };
        if (string.Equals(form["filetype"], "pdf", StringComparison.OrdinalIgnoreCase))
        {
            Run("pdftoppm", "-r", "200", "-png", upload, Path.Combine(folder, "page"));
            images = Directory.GetFiles(folder, "page*.png").Order().ToList();
        }

        string language = form["language"] == "ger" ? "deu" : "eng";
        var parsedResults = images.Select(image => new { ParsedText = Run("tesseract", image, "stdout", "-l", language), FileParseExitCode = 1, ErrorMessage = "", ErrorDetails = "" }).ToList();

        return Results.Json(new { ParsedResults = parsedResults, OCRExitCode = 1, IsErroredOnProcessing = false, ProcessingTimeInMilliseconds = stopwatch.ElapsedMilliseconds }, json);
    }
    catch (InvalidOperationException ex)
    {
        return Results.Json(new { OCRExitCode = 99, IsErroredOnProcessing = true, ErrorMessage = new[] { ex.Message } }, json);
    }
    finally
    {
        Directory.Delete(folder, true);
    }
});

app.Run();

// Runs a tool and gives back its standard output; a non-zero exit becomes an exception with its standard error.
static string Run(string tool, params string[] arguments)
{
    // Requests come side by side, so each tool runs on one thread (tesseract's threads would only wait for one another).
    var startInfo = new ProcessStartInfo(tool) { RedirectStandardOutput = true, RedirectStandardError = true, Environment = { ["OMP_THREAD_LIMIT"] = "1" } };
    foreach (string argument in arguments)
        startInfo.ArgumentList.Add(argument);

    using var process = Process.Start(startInfo);
    var standardError = process.StandardError.ReadToEndAsync();
    string output = process.StandardOutput.ReadToEnd();
    process.WaitForExit();
    if (process.ExitCode != 0)
        throw new InvalidOperationException($"{tool}: {standardError.Result}");

    return output;
}
