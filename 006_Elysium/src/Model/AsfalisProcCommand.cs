/*
 * Runs one of three operations on a new NgxConnector, chosen by the exact text of
 * AsfalisProcCommandType, and passes the option's paths, IDs and dialog settings through. Each
 * operation turns the connector's outcome into an int status code.
 */
using Elysium.AsfalisLite;
using Elysium.AsfalisLite.Model;
using System;
using System.Text;

namespace Elysium.JobScheduler.Model
{
    internal class AsfalisProcCommand
    {
        public static void Execute(JobSchedulerOption option)
        {
            // String equality here is ordinal and case-sensitive, so "convert" or a null type
            // matches no branch and nothing runs; Execute also discards the int each operation
            // returns.
            if(option.AsfalisProcCommandType == "Convert")
            {
                Convert(option);
            }
            else if (option.AsfalisProcCommandType == "ImportDialog")
            {
                ImportDialogCommand(option);
            }
            else if (option.AsfalisProcCommandType == "ExportDialog")
            {
                ExportDialogCommand(option);
            }
        }

        public static int Convert(JobSchedulerOption option)
        {
            NgxConnector connector = new NgxConnector();
            // TargetPath takes precedence when both paths are set. If both are null no conversion
            // runs, and 0 is still returned.
            if (option.TargetPath != null)
            {
                connector.Convert(option.TargetPath);
            }
            else if(option.InputFilePath != null)
            {
                connector.ConvertFromJson(option.InputFilePath, option.Identification);
            }
            return 0;
        }

        public static int ImportDialogCommand(JobSchedulerOption option)
        {
            NgxConnector connector = new NgxConnector();
            bool result = connector.ImportDialog(
                option.CadId,
                option.ComponentModule,
                option.TargetPath,
                option.InputFilePath,
                option.FileTypeIndex,
                option.InitialDirPath,
                option.Identification);

            // A false dialog result becomes -1, and true becomes 0.
            if (!result)
            {
                return -1;
            }

            return 0;
        }

        public static int ExportDialogCommand(JobSchedulerOption option)
        {
            NgxConnector connector = new NgxConnector();
            // Unlike the import path, the connector's int is returned unchanged, and InputFilePath
            // comes first in the argument order.
            int result = connector.ExportDialog(
                option.InputFilePath,
                option.CadId,
                option.ComponentModule,
                option.TargetPath,
                option.OutputFilePath,
                option.FileTypeIndex,
                option.InitialDirPath,
                option.Identification);

            return result;
        }
    }
}
