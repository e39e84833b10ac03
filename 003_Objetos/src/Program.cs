/*
 * With an argument, runs a ConsoleSession on it until Loop returns true; otherwise opens
 * MainWindow and calls its Menu.
 */
using System;

internal sealed class Program
{
    [STAThread]
    private static void Main(string[] args)
    {
        if (args.Length > 0)
        {
            ConsoleSession LanzadorDatos = new ConsoleSession(args[0]);
            LanzadorDatos.LanzaE();

			do
			{}
			while(!LanzadorDatos.Loop());
			return;
        }

        MainWindow Lanzador = new MainWindow();
        Lanzador.Menu();
    } // Main
} // clase
