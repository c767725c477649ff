// Stand-in for the phone: a console program that runs the app on the Phone class, reading a
// user's commands from standard input and printing each screen.
namespace CQDelivery.Host;

public static class Program
{
    public static void Main()
    {
        using var phone = new Phone();
        Console.Write(phone.Screen());
        while (true)
        {
            if (!Console.IsInputRedirected)
                Console.Write("> ");
            string line = Console.ReadLine();
            if (line == null || line.Trim() == "quit")
                return;
            if (Console.IsInputRedirected)
                Console.WriteLine("> " + line);
            Console.Write(phone.Run(line));
        }
    }
}
