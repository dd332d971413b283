/*
 * Maps program ids to file numbers by offsetting them from a fixed base of 8448, and defines
 * program size limits and a direct-program file number.
 */
namespace OvenCommander
{
    public class OvenTools
    {
        private const uint PROGRAM_FILES_BEGIN = 8448;

        public const uint FILE_DIRECT_PROGRAM = 12288;

        public const int MAX_PROGRAM_SIZE = 400;
        public const int MAX_PROGRAM_HEADER_SIZE = 100;

        public static uint programFileToId(uint aFile)
        {
            // For example, file 8451 gives id 3, and programIdToFile(3) gives 8451 again.
            return aFile - PROGRAM_FILES_BEGIN;
        }

        public static uint programIdToFile(uint aProgramIndex)
        {
            return PROGRAM_FILES_BEGIN + aProgramIndex;
        }

    }
}
