/*
 * Entry point for the executable; Main returns at once without doing anything.
 */
using ExcelDna.Integration;
using QLNet;


namespace RenroBex
{
    class Program
    {
        static void Main(string[] args)
        {

            return;
        }
    }
}
