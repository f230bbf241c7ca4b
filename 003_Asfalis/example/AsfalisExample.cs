// README example for 003 Asfalis: a STEP -> CATIA V5 translation handed over as a job input and run through the
// executor service (run_executor_service.bat beside Asfalis.dll). Build it into Asfalis' output folder (see README).
using System;
using System.IO;
using Asfalis.Model;
using Asfalis.Model.AsfalisConfigSetting;
using Asfalis.Model.ExecutorService;

/// <summary>
/// Writes a job input file the way a submitting program would, then loads and runs it in the same
/// process.
/// </summary>
class AsfalisExample
{
    static void Main()
    {
        var work = Path.Combine(Path.GetTempPath(), "asfalis_example");
        var workingDirectory = Path.Combine(work, "session1");
        Directory.CreateDirectory(workingDirectory);
        File.WriteAllText(Path.Combine(work, "model.stp"), "ISO-10303-21;\n");

        // The job input, as a program that hands jobs over writes it.
        var configSetting = ConfigSetting.Deserialize();
        var configuration = new AsfalisConfiguration(configSetting);
        var job = new CadToCadTranslation
        {
            WorkingDirectory = workingDirectory,
            InputFilePath = Path.Combine(work, "model.stp"),
            OutputFilePath = Path.Combine(work, "out", "model.CATPart"),
            WriterCadId = CadId.Step,
            ReaderCadId = CadId.CatiaV5,
            StartedAt = DateTime.Now,
            WriterComponent = new AsfalisComponent(configuration.FindWriterServiceByCadId(CadId.Step), configuration),
            DekComponent = new AsfalisComponent(AsfalisComponent.ServiceIdDefinition.Dek, configuration),
            ReaderComponent = new AsfalisComponent(configuration.FindReaderServiceByCadId(CadId.CatiaV5), configuration),
        };
        // The override is set before Serialize at 155, so it travels in the job input file.
        job.ReaderComponent.OverwriteParameter("output_unit", "inch");
        // LoadFromWorkingDirectory at 158 reads this same file back, so the run sees only what was
        // serialized.
        File.WriteAllText(Path.Combine(workingDirectory, CadToCadTranslation.JobInputFileName), job.Serialize());

        // The job run, as JobScheduler runs it.
        job = CadToCadTranslation.LoadFromWorkingDirectory(workingDirectory, configSetting);
        // The executor service is initialized before Execute and terminated after it.
        ExecutorServiceFactory.Instance.Initialize("asfalis-example", AppDomain.CurrentDomain.BaseDirectory, work, "");
        var result = job.Execute(Path.Combine(work, "out", "model.log"));
        ExecutorServiceFactory.Instance.ExecutorService.Terminate();

        Console.WriteLine("Succeeded: {0}, output: {1}", result.Succeeded, result.OutputTopFilePath);
        // This log is the path that was passed to Execute at 160.
        Console.Write(File.ReadAllText(Path.Combine(work, "out", "model.log")));
    }
}
