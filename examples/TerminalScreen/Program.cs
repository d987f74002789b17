using System.Text;
using ItpToolkit.Core.Models;

// Feeds standard input to an 80x24 terminal buffer in chunks, then prints the screen and cursor.
var terminal = new TerminalBuffer();
using var input = Console.OpenStandardInput();
var chunk = new byte[4096];
int count;
while ((count = input.Read(chunk, 0, chunk.Length)) > 0)
    terminal.Feed(chunk, count);

var row = new StringBuilder();
for (int y = 0; y < terminal.Rows; y++)
{
    row.Clear();
    for (int x = 0; x < terminal.Columns; x++) row.Append(terminal[x, y].Ch);
    Console.WriteLine(row.ToString().TrimEnd());
}
Console.WriteLine($"cursor: row {terminal.CursorY + 1}, column {terminal.CursorX + 1}");
