using System;
namespace FenveVio.Example
{
    using System.Threading;

    /// <summary>
    /// Does the host program's part for the plug-in: creates it as an IBurnMethod, reads the
    /// version, runs one burn while showing its progress, and reads the version again.
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            if (args.Length < 3)
            {
                Console.WriteLine("Usage: BurnExample.exe <tool and firmware folder> <tool name> <firmware file>");
                return 1;
            }

            BurnToolInfo oInfo = new BurnToolInfo
            {
                strBinSource = args[0],
                strBurnExe = args[1],
                strBurnBin = args[2],
                strDllName = "FenveVio",
                bIsNeedBurn = true
            };
            IBurnMethod oBurnMethod = new BurnIn();
            oBurnMethod.Init(oInfo);
            Console.WriteLine("Version: " + oBurnMethod.GetVersion());

            int nResult = (int)BurnInState.Fail;
            Thread oBurnThread = new Thread(() => nResult = oBurnMethod.StartBurn());
            oBurnThread.Start();

            double nLastPersent = -1;
            bool bIsDone;
            do
            {
                bIsDone = oBurnThread.Join(100);
                if (oBurnMethod.nProcessPersent != nLastPersent)
                {
                    nLastPersent = oBurnMethod.nProcessPersent;
                    Console.WriteLine("Progress: " + nLastPersent + "%");
                }
            } while (!bIsDone);

            //return 1 is success, anything else is fail.
            Console.WriteLine("Result: " + (nResult == (int)BurnInState.Success ? "Success" : "Fail"));
            Console.WriteLine("Version: " + oBurnMethod.GetVersion());
            return nResult == (int)BurnInState.Success ? 0 : 1;
        }
    }
}
