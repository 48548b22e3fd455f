/*
 * Splits a packed data file into separate files using a text index in which each line holds
 * name|offset|size. Each matching byte range of the sibling .dat file is copied into a "dump"
 * folder, under a name prefixed with the index file's base name. Entries whose resolved path falls
 * outside the dump folder are skipped.
 */
using System;
using System.IO;

namespace deTOCicate
{
    class Program
    {
        static void Main(string[] args)
        {
            StreamReader sr = new StreamReader(args[0]);
            // The data path replaces the last four characters of the index path, so "game.toc"
            // becomes "game.dat".
            string dataFile = args[0].Substring(0, args[0].Length - 4) + ".dat";
            BinaryReader br = new BinaryReader(new FileStream(dataFile, FileMode.Open, FileAccess.Read));
            String line;
            string fileNamePrefix = Path.GetFileNameWithoutExtension(args[0]) + "_";
            string dumpDirectory = "dump";
            Directory.CreateDirectory(dumpDirectory);
            // The trailing separator keeps a sibling folder such as "dump2" from passing the
            // prefix check below.
            string dumpRoot = Path.GetFullPath(dumpDirectory).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            line = sr.ReadLine();
            while (line != null)
            {
                String[] split = line.Split('|');
                String fileName = fileNamePrefix + split[0];
                string outputPath = Path.GetFullPath(Path.Combine(dumpDirectory, fileName));
                if (!outputPath.StartsWith(dumpRoot, StringComparison.OrdinalIgnoreCase))
                {
                    Console.Out.WriteLine("Skipping " + fileName + ": path is outside the dump folder");
                    line = sr.ReadLine();
                    continue;
                }
                uint fileOffset = Convert.ToUInt32(split[1]);
                br.BaseStream.Seek(fileOffset, SeekOrigin.Begin);
                BinaryWriter fileOut = new BinaryWriter(new FileStream(outputPath, FileMode.Create));
                uint fileSize = Convert.ToUInt32(split[2]);
                // ReadBytes returns fewer bytes if the data file ends before offset plus size, and
                // that shorter buffer is written as it is.
                byte[] fileBuffer = br.ReadBytes((int)fileSize);
                fileOut.Write(fileBuffer, 0, fileBuffer.Length);
                Console.Out.WriteLine(fileName + " " + split[1] + " " + split[2]);
                fileOut.Close();
                line = sr.ReadLine();
            }
            Console.Out.WriteLine();
            sr.Close();
            br.Close();
            Console.Out.WriteLine("Done! Press any key to continue...");
            Console.ReadKey();
        }
    }
}
