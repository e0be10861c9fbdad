// Stand-in for the Figgle package, which the package registry here does not serve.
// It draws every font with Spectre.Console's built-in FIGlet font.
using System.IO;
using Spectre.Console;

namespace Figgle
{
    public static class FiggleFonts
    {
        public static FiggleFont Rectangles { get; } = new FiggleFont();
    }

    public class FiggleFont
    {
        public string Render(string message)
        {
            StringWriter writer = new StringWriter();
            IAnsiConsole console = AnsiConsole.Create(new AnsiConsoleSettings
            {
                Ansi        = AnsiSupport.No,
                ColorSystem = ColorSystemSupport.NoColors,
                Out         = new AnsiConsoleOutput(writer)
            });
            console.Profile.Width = 1000;
            console.Write(new FigletText(message));
            return writer.ToString();
        }
    }
}
