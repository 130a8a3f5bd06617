// Runs invoice recognition with all modules on a PDF or image and prints the result as JSON:
// dotnet run --project example -- <pdf or image>
using System;
using System.IO;
using Newtonsoft.Json;
using obletec.DocumentRecognition;
using obletec.DocumentRecognition.DataObjects.InvoiceRecognition;
using obletec.DocumentRecognition.Enums.InvoiceRecognition;

if (args.Length != 1)
{
    Console.Error.WriteLine("usage: dotnet run --project example -- <pdf or image>");
    return 2;
}

var service = new InvoiceRecognitionService(new JobOptions
{
    FileBytes = File.ReadAllBytes(args[0]),
    RecognitionModules = RecognitionModules.All
});
RecognitionResult result = await service.AutomaticInvoiceRecognitionAsync();

Console.WriteLine(JsonConvert.SerializeObject(result, Formatting.Indented));
return result.State == ResultState.Completed ? 0 : 1;
