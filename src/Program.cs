using System;

namespace JALRAVIO.AOIStagePart
{
    /// <summary>
    /// Starts the station and runs it until Enter is pressed.
    /// </summary>
    static class Program
    {
        static int Main()
        {
            StagePart stagePart;
            try
            {
                stagePart = new StagePart();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return 1;
            }
            stagePart.Star();
            Console.WriteLine("运行中,按回车键停止");
            Console.ReadLine();
            stagePart.Stop();
            return 0;
        }
    }
}
