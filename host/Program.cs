using System;

namespace GameHost
{
	public static class Program
	{
		/// <summary>Starts at the startup scene and reads typed input until `quit`.</summary>
		public static void Main()
		{
			Player.Start(0);
			Player.Run(Console.In, Console.Out);
		}
	}
}
