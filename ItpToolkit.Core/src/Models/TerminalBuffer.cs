/*
 * Turns a stream of terminal output into a grid of cells plus a capped scrollback history. Text or
 * UTF-8 bytes pass through Feed into FeedChar, a state machine that sends printable characters to
 * PutChar and escape, CSI and OSC sequences to handlers that move the cursor, erase, scroll,
 * switch screens or set colours. All handlers share the cursor, the current attributes, the scroll
 * region and the deferred-wrap flag. Version rises when cells, scrolling or the active screen
 * change, but moves of the cursor alone leave it unchanged.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace ItpToolkit.Core.Models;

/// <summary>
/// Parser i bufor ekranu terminala — podzbiór VT100/ANSI.
/// </summary>
public sealed class TerminalBuffer
{
    /// <summary>
    /// Once the scrollback passes this count the oldest line is dropped, so the history never holds
    /// more than 2000 rows.
    /// </summary>
    private const int MaxScrollback = 2000;

    private int _cols;
    private int _rows;
    /// <summary>
    /// These are the current attributes that PutChar stamps onto each written cell. While _bold is
    /// set, basic foreground colours chosen after it also get their bright palette entry.
    /// </summary>
    private bool _bold, _inverse;
    /// <summary>
    /// This is the inclusive row range used by LineFeed, ReverseIndex, the scrolls and line
    /// insert/delete. Resize, Reset and an invalid DECSTBM all set it back to the whole screen.
    /// </summary>
    private int _scrollTop, _scrollBottom;
    /// <summary>
    /// Stored by ESC 7 or CSI s and restored by ESC 8 or CSI u. On restore the position is clamped
    /// to the current grid.
    /// </summary>
    private int _savedX, _savedY;
    // zawijanie odroczone: po zapisaniu znaku w ostatniej kolumnie dopiero
    // następny znak przenosi kursor do nowego wiersza
    private bool _wrapPending;
    /// <summary>
    /// Ground prints, Escape follows ESC, and Csi collects parameters after ESC [. Osc and OscEsc
    /// swallow an operating-system command until BEL or ESC \. Charset eats the single designator
    /// after ESC ( ) * +, and CsiIgnore discards an unsupported CSI up to its final byte.
    /// </summary>
    private enum ParserState { Ground, Escape, Csi, Osc, OscEsc, Charset, CsiIgnore }
    private ParserState _state;
    /// <summary>
    /// _paramDigits gathers the digits of the CSI parameter in progress and _params holds the
    /// finished ones, while _osc buffers at most 512 OSC characters.
    /// </summary>
    private readonly StringBuilder _osc = new(), _paramDigits = new();
    private readonly List<int> _params = new();
    /// <summary>
    /// A '?', '&lt;', '=' or '&gt;' inside a CSI sets this, and SetMode acts only when it is '?'.
    /// </summary>
    private char _privateMarker;

    // bufor rezerwowy — programy pełnoekranowe (mc, less, htop) przełączają się
    // na niego trybem 1049/47 i zostawiają ekran nienaruszony po wyjściu
    private TerminalCell[,]? _altScreen;
    /// <summary>
    /// Holds the main screen's cursor while the alternate screen is shown, and it is restored,
    /// clamped, on exit.
    /// </summary>
    private int _altCursorX, _altCursorY;

    public int Columns => _cols;
    public int Rows => _rows;
    public int CursorX { get; private set; }
    public int CursorY { get; private set; }
    /// <summary>
    /// DEC private mode 25 toggles this.
    /// </summary>
    public bool CursorVisible { get; private set; } = true;

    /// <summary>
    /// Rośnie przy każdej zmianie zawartości.
    /// </summary>
    public long Version { get; private set; }

    /// <summary>
    /// The grid is indexed [column, row]. It starts at 0×0, so the first Resize copies nothing from
    /// it.
    /// </summary>
    private TerminalCell[,] _screen = new TerminalCell[0, 0];
    // historia wierszy wypchniętych u góry ekranu
    private readonly List<TerminalCell[]> _scrollback = new();
    // bieżące kolory atrybutów — ustawia SGR
    private TerminalColor _fg = TerminalColor.Default, _bg = TerminalColor.Default;
    // dekoder stanowy: sekwencje UTF-8 mogą być rozcięte między kolejnymi porcjami danych
    private readonly System.Text.Decoder _utf8 = Encoding.UTF8.GetDecoder();
    private readonly char[] _charBuf = new char[4];

    /// <summary>
    /// The grid is sized at once, and Resize raises tiny values to at least 2 columns by 1 row.
    /// </summary>
    public TerminalBuffer(int columns = 80, int rows = 24)
    {
        Resize(columns, rows);
    }

    /// <summary>
    /// Gives a read-only cell where x is the column and y the row. Callers must stay within Columns
    /// × Rows.
    /// </summary>
    public TerminalCell this[int x, int y] => _screen[x, y];
    public int ScrollbackCount => _scrollback.Count;
    /// <summary>
    /// Index 0 is the oldest line kept. Each line has the width the screen had when it scrolled
    /// off, so after a Resize it may differ from Columns.
    /// </summary>
    public TerminalCell[] GetScrollbackLine(int index) => _scrollback[index];

    /// <summary>
    /// Dopasowuje rozmiar siatki do okna, zachowując zawartość mieszczącą się
    /// w nowym rozmiarze.
    /// </summary>
    public void Resize(int columns, int rows)
    {
        // At least two columns and one row keep bounds such as _cols - 1 non-negative for Clamp
        // and the cursor.
        columns = Math.Max(2, columns);
        rows = Math.Max(1, rows);

        // A fresh grid is filled with spaces and the overlapping top-left block is then copied in.
        // Shrinking 80×24 to 60×20 therefore keeps columns 0–59 of rows 0–19 and drops the rest.
        var newScreen = new TerminalCell[columns, rows];
        for (int x = 0; x < columns; x++)
            for (int y = 0; y < rows; y++)
                newScreen[x, y].Ch = ' ';

        var oldScreen = _screen;
        int oldCols = _cols, oldRows = _rows;

        int copyCols = Math.Min(columns, oldCols);
        int copyRows = Math.Min(rows, oldRows);
        for (int y = 0; y < copyRows; y++)
            for (int x = 0; x < copyCols; x++)
                newScreen[x, y] = oldScreen[x, y];

        _screen = newScreen;
        _cols = columns;
        _rows = rows;
        // The scroll region always returns to the full screen, because the old margins may no
        // longer fit.
        _scrollTop = 0;
        _scrollBottom = rows - 1;
        CursorX = Math.Min(CursorX, columns - 1);
        CursorY = Math.Min(CursorY, rows - 1);

        // ekran odłożony na czas bufora rezerwowego musi mieć ten sam rozmiar
        if (_altScreen != null)
        {
            // The parked main screen gets the same dimensions, with blanks in any new cells, so
            // restoring it later never indexes outside the grid.
            var oldAlt = _altScreen;
            _altScreen = new TerminalCell[columns, rows];
            for (int x = 0; x < columns; x++)
                for (int y = 0; y < rows; y++)
                    _altScreen[x, y] = x < oldAlt.GetLength(0) && y < oldAlt.GetLength(1) ? oldAlt[x, y] : BlankCell();
        }
        Version++;
    }

    /// <summary>
    /// Clears the visible grid, resets attributes and scroll region and homes the cursor. The
    /// scrollback, saved cursor, cursor visibility and any parked alternate screen are left as they
    /// were.
    /// </summary>
    public void Reset()
    {
        for (int y = 0; y < _rows; y++)
            for (int x = 0; x < _cols; x++)
                _screen[x, y] = new TerminalCell { Ch = ' ' };
        CursorX = CursorY = 0;
        _fg = _bg = TerminalColor.Default;
        _bold = _inverse = false;
        _scrollTop = 0;
        _scrollBottom = _rows - 1;
        _wrapPending = false;
        Version++;
    }

    public void Feed(string text)
    {
        // A null or empty string is ignored.
        if (string.IsNullOrEmpty(text)) return;
        foreach (char ch in text)
            FeedChar(ch);
    }

    public void Feed(byte[] bytes, int count)
    {
        // A null array or a count of zero or less is ignored.
        if (bytes == null || count <= 0) return;
        // UTF-8 yields at most one char per byte plus one for bytes held over from the previous
        // call, hence count + 1. The stateful decoder completes a split sequence on the next call.
        var chars = new char[count + 1];
        int n = _utf8.GetChars(bytes, 0, count, chars, 0);
        for (int i = 0; i < n; i++)
            FeedChar(chars[i]);
    }

    /// <summary>
    /// Dispatches one UTF-16 char according to the parser state. The state persists between calls,
    /// so a sequence may be split across several Feed calls.
    /// </summary>
    private void FeedChar(char ch)
    {
        switch (_state)
        {
            case ParserState.Ground:
                Ground(ch);
                break;
            case ParserState.Escape:
                EscapeChar(ch);
                break;
            case ParserState.Csi:
                CsiChar(ch);
                break;
            case ParserState.Osc:
                // OSC ends on BEL or on ESC \. Its text is kept only up to 512 characters and is
                // cleared when the command ends.
                if (ch == '\x07') { _state = ParserState.Ground; _osc.Clear(); }
                else if (ch == '\x1b') _state = ParserState.OscEsc;
                else if (_osc.Length < 512) _osc.Append(ch);
                break;
            case ParserState.OscEsc:
                // After an ESC inside OSC only '\' ends the command. Any other char resumes OSC
                // and is itself dropped.
                _state = ch == '\\' ? ParserState.Ground : ParserState.Osc;
                if (_state == ParserState.Ground) _osc.Clear();
                break;
            case ParserState.Charset:
                // The charset designator is consumed and ignored.
                _state = ParserState.Ground;
                break;
            case ParserState.CsiIgnore:
                // Any byte from 0x40 to 0x7E ends the discarded sequence.
                if (ch >= 0x40 && ch <= 0x7e) _state = ParserState.Ground;
                break;
        }
    }

    /// <summary>
    /// Handles C0 controls and drops other chars below 32. Every remaining char is printed after
    /// any deferred wrap has been completed.
    /// </summary>
    private void Ground(char ch)
    {
        switch (ch)
        {
            case '\x1b': _state = ParserState.Escape; return;
            case '\x07': return;                 // dzwonek
            case '\b': Backspace(); return;
            case '\t': Tab(); return;
            case '\n': case '\v': case '\f': LineFeed(); return;
            // CR cancels a pending wrap. So a line of exactly 80 chars on 80 columns followed by
            // \r\n moves down one row, not two.
            case '\r': CursorX = 0; _wrapPending = false; return;
            case '\x0e': case '\x0f': return;    // przełączanie zestawów znaków
        }
        if (ch < 32) return;

        // The last-column cell was already written, so only now, when another printable char
        // arrives, does the cursor go to column 0 of the next line. This scrolls if the cursor is
        // at the region bottom.
        if (_wrapPending)
        {
            CursorX = 0;
            LineFeed();
            _wrapPending = false;
        }
        PutChar(ch);
    }

    private void EscapeChar(char ch)
    {
        switch (ch)
        {
            // '[' starts a CSI and clears the parameters and private marker left by the previous
            // one.
            case '[': _state = ParserState.Csi; _params.Clear(); _paramDigits.Clear(); _privateMarker = '\0'; break;
            case ']': _state = ParserState.Osc; _osc.Clear(); break;
            // A charset designation takes one more char, which the Charset state swallows.
            case '(': case ')': case '*': case '+': _state = ParserState.Charset; break;
            case '7': SaveCursor(); _state = ParserState.Ground; break;
            case '8': RestoreCursor(); _state = ParserState.Ground; break;
            case 'D': LineFeed(); _state = ParserState.Ground; break;            // index
            case 'E': CursorX = 0; LineFeed(); _state = ParserState.Ground; break; // nel
            case 'M': ReverseIndex(); _state = ParserState.Ground; break;
            case 'c': Reset(); _state = ParserState.Ground; break;                 // RIS
            // These finals, and any unknown one, return to Ground with no effect.
            case '=': case '>': case 'H': case 'Z': _state = ParserState.Ground; break;
            default: _state = ParserState.Ground; break;
        }
    }

    private void CsiChar(char ch)
    {
        // parametry numeryczne
        if (ch >= '0' && ch <= '9')
        {
            // Digits beyond eight are dropped, so a parameter stays at or below 99,999,999 and
            // int.TryParse cannot overflow.
            if (_paramDigits.Length < 8) _paramDigits.Append(ch);
            return;
        }
        // Each ';' closes a parameter and an empty one is stored as 0, so ESC[;5H yields [0, 5].
        if (ch == ';') { PushParam(); return; }
        if (ch == '?' || ch == '<' || ch == '=' || ch == '>') { _privateMarker = ch; return; }

        // A final byte closes the last parameter. ExecuteCsi therefore always sees at least one
        // entry, and ESC[m gives [0].
        if (ch >= '@' && ch <= '~')
        {
            PushParam();
            ExecuteCsi(ch);
            _state = ParserState.Ground;
            return;
        }
        // A control char inside a CSI runs at once, and parsing of the CSI carries on afterwards.
        if (ch < 32) { Ground(ch); return; } // znak sterujący wewnątrz sekwencji — wykonaj natychmiast
        // Any other char, such as an intermediate byte, makes the rest of the sequence be skipped
        // until its final byte.
        _state = ParserState.CsiIgnore;
    }

    private void PushParam()
    {
        if (_paramDigits.Length > 0)
        {
            _params.Add(int.TryParse(_paramDigits.ToString(), out int v) ? v : 0);
        }
        else
        {
            _params.Add(0);
        }
        _paramDigits.Clear();
    }

    /// <summary>
    /// Missing and zero parameters both yield def. ESC[0A and ESC[A both move up one row, while J
    /// and K pass def 0 so their 0 stays 0.
    /// </summary>
    private int Param(int index, int def)
    {
        if (index >= _params.Count) return def;
        int v = _params[index];
        return v == 0 ? def : v;
    }

    private void ExecuteCsi(char final)
    {
        switch (final)
        {
            case 'A': MoveCursor(0, -Param(0, 1)); break; // CUU
            case 'B': MoveCursor(0, Param(0, 1)); break;  // CUD
            case 'C': MoveCursor(Param(0, 1), 0); break;  // CUF
            case 'D': MoveCursor(-Param(0, 1), 0); break; // CUB
            // Moves to column 0 of a later or earlier row, clamped to the grid and without
            // scrolling.
            case 'E': CursorX = 0; MoveCursor(0, Param(0, 1)); break;
            case 'F': CursorX = 0; MoveCursor(0, -Param(0, 1)); break;
            // Positions are 1-based on the wire, so one is subtracted and the result clamped.
            // ESC[200G on 80 columns lands on column 79.
            case 'G': CursorX = Clamp(Param(0, 1) - 1, 0, _cols - 1); break;
            // ESC[5;10H puts the cursor on row 4, column 9 (0-based). It is clamped to the whole
            // screen, not to the scroll region.
            case 'H':
            case 'f':
                CursorY = Clamp(Param(0, 1) - 1, 0, _rows - 1);
                CursorX = Clamp(Param(1, 1) - 1, 0, _cols - 1);
                break;
            case 'd': CursorY = Clamp(Param(0, 1) - 1, 0, _rows - 1); break;
            case 'J': EraseInDisplay(Param(0, 0)); break;
            case 'K': EraseInLine(Param(0, 0)); break;
            case 'X': EraseChars(Param(0, 1)); break;
            case 'P': DeleteChars(Param(0, 1)); break;
            case '@': InsertChars(Param(0, 1)); break;
            case 'L': InsertLines(Param(0, 1)); break;
            case 'M': DeleteLines(Param(0, 1)); break;
            case 'S': ScrollUp(Param(0, 1)); break;
            case 'T': ScrollDown(Param(0, 1)); break;
            case 'm': Sgr(); break;
            case 'r': SetScrollRegion(); break;
            case 'h': SetMode(true); break;
            case 'l': SetMode(false); break;
            // Status queries are parsed but get no reply.
            case 'n': DeviceStatus(Param(0, 0)); break;
            case 's': SaveCursor(); break;
            case 'u': RestoreCursor(); break;
            case 'I': case 'N': case 'O': case 'Q': case 'R': case 'U': case 'V': case 'W':
            case 'e': case 'g': case 'i': case 'j': case 'k': case 't':
                break; // sekwencje nieistotne dla rysowania
        }
        // Every CSI but SGR, including cursor moves and erases, cancels a pending wrap.
        if (final != 'm') _wrapPending = false;
    }

    /// <summary>
    /// Only DEC private modes are honoured, and every listed parameter is applied in order.
    /// ESC[?25;1049h both shows the cursor and enters the alternate screen.
    /// </summary>
    private void SetMode(bool set)
    {
        // '?' = tryb prywatny (DEC), '' = ANSI — obsługujemy tylko istotne prywatne
        if (_privateMarker != '?') return;
        foreach (int mode in _params)
        {
            switch (mode)
            {
                case 1: /* kursorowe klawisze aplikacji — nie dotyczy rysowania */ break;
                case 25: CursorVisible = set; break;
                // Modes 1049, 47 and 1047 are handled alike, since UseAltScreen itself saves and
                // restores the cursor.
                case 1049:
                    UseAltScreen(set);
                    break;
                case 47:
                case 1047:
                    UseAltScreen(set);
                    break;
            }
        }
    }

    /// <summary>
    /// Entering parks the main grid and cursor in _altScreen and shows a blank grid with the cursor
    /// at home, and entering again while already there changes no cells. Leaving brings back the
    /// main grid and the clamped saved cursor. Attributes and scroll region are not switched in
    /// either direction.
    /// </summary>
    private void UseAltScreen(bool enter)
    {
        if (enter)
        {
            if (_altScreen == null)
            {
                _altScreen = _screen;
                _altCursorX = CursorX;
                _altCursorY = CursorY;
                _screen = new TerminalCell[_cols, _rows];
                for (int x = 0; x < _cols; x++)
                    for (int y = 0; y < _rows; y++)
                        _screen[x, y].Ch = ' ';
                CursorX = CursorY = 0;
            }
        }
        else if (_altScreen != null)
        {
            _screen = _altScreen;
            _altScreen = null;
            CursorX = Math.Min(_altCursorX, _cols - 1);
            CursorY = Math.Min(_altCursorY, _rows - 1);
        }
        Version++;
    }

    private void DeviceStatus(int mode)
    {
        // odpowiedzi na zapytania o stan nie są wysyłane
    }

    /// <summary>
    /// Applies the parameters left to right, so order matters. ESC[1;31m sets bold first and picks
    /// palette index 9, while ESC[31;1m picks index 1 and only then sets bold.
    /// </summary>
    private void Sgr()
    {
        if (_params.Count == 0) { _fg = _bg = TerminalColor.Default; _bold = _inverse = false; return; }
        for (int i = 0; i < _params.Count; i++)
        {
            int p = _params[i];
            switch (p)
            {
                case 0: _fg = _bg = TerminalColor.Default; _bold = _inverse = false; break;
                case 1: _bold = true; break;
                case 2: break;
                case 4: case 3: break; // podkreślenie/kursywa — pomijamy (czcionka domyślna)
                case 7: _inverse = true; break;
                case 22: _bold = false; break;
                case 27: _inverse = false; break;
                case 39: _fg = TerminalColor.Default; break;
                case 49: _bg = TerminalColor.Default; break;
                default:
                    // 30–37 select index 0–7, or 8–15 while bold is set. 90–97 always select 8–15,
                    // 40–47 set the background to 0–7 and 100–107 to 8–15.
                    if (p >= 30 && p <= 37) _fg = TerminalColor.FromIndex((p - 30) + (_bold ? 8 : 0));
                    else if (p >= 90 && p <= 97) _fg = TerminalColor.FromIndex((p - 90) + 8);
                    else if (p >= 40 && p <= 47) _bg = TerminalColor.FromIndex(p - 40);
                    else if (p >= 100 && p <= 107) _bg = TerminalColor.FromIndex((p - 100) + 8);
                    else if (p == 38 || p == 48)
                    {
                        // 38 and 48 start an extended colour, where 5;n selects palette entry n
                        // and 2;r;g;b a direct colour. The index then skips the consumed values so
                        // they are not read as separate codes. With too few values left, only the
                        // 38 or 48 is consumed.
                        bool fg = p == 38;
                        if (i + 1 < _params.Count)
                        {
                            int n = _params[i + 1];
                            if (n == 5 && i + 2 < _params.Count)
                            {
                                var c = TerminalColor.From256(_params[i + 2]);
                                if (fg) _fg = c; else _bg = c;
                                i += 2;
                            }
                            else if (n == 2 && i + 4 < _params.Count)
                            {
                                // The components are cast to byte without a range check.
                                var c = new TerminalColor((byte)_params[i + 2], (byte)_params[i + 3], (byte)_params[i + 4]);
                                if (fg) _fg = c; else _bg = c;
                                i += 4;
                            }
                        }
                    }
                    break;
            }
        }
    }

    /// <summary>
    /// Writes the char with the current colours, bold and inverse, then advances. At the right edge
    /// the cursor stays on the last column with a wrap pending instead of moving to the next line.
    /// </summary>
    private void PutChar(char ch)
    {
        // This keeps the write inside the grid if the cursor sits past the last column.
        if (CursorX >= _cols) { CursorX = _cols - 1; _wrapPending = true; }

        ref var c = ref _screen[CursorX, CursorY];
        c.Ch = ch;
        c.Foreground = _fg;
        c.Background = _bg;
        c.Bold = _bold;
        c.Inverse = _inverse;

        CursorX++;
        if (CursorX >= _cols)
        {
            CursorX = _cols - 1;
            _wrapPending = true;
        }
        Version++;
    }

    private void Backspace()
    {
        if (CursorX > 0) CursorX--;
        _wrapPending = false;
    }

    private void Tab()
    {
        // Tab stops are fixed every 8 columns, so from column 13 the cursor goes to 16. From
        // column 78 on 80 columns the target 80 is clamped to 79.
        int next = ((CursorX / 8) + 1) * 8;
        CursorX = Clamp(next, 0, _cols - 1);
        _wrapPending = false;
    }

    private void LineFeed()
    {
        _wrapPending = false;
        // At the bottom margin the region scrolls up, and elsewhere the cursor moves down,
        // stopping at the last row. A cursor on the last row below a narrowed region stays put
        // without scrolling.
        if (CursorY == _scrollBottom)
            ScrollUp(1);
        else if (CursorY < _rows - 1)
            CursorY++;
    }

    private void ReverseIndex()
    {
        // Works like LineFeed upward: at the top margin the region scrolls down, and elsewhere the
        // cursor rises, stopping at row 0.
        if (CursorY == _scrollTop)
            ScrollDown(1);
        else if (CursorY > 0)
            CursorY--;
    }

    private void MoveCursor(int dx, int dy)
    {
        // Relative moves clamp to the whole grid and never scroll.
        CursorX = Clamp(CursorX + dx, 0, _cols - 1);
        CursorY = Clamp(CursorY + dy, 0, _rows - 1);
        _wrapPending = false;
    }

    private void SaveCursor() { _savedX = CursorX; _savedY = CursorY; }
    /// <summary>
    /// The stored position is clamped because a Resize may have come between save and restore.
    /// </summary>
    private void RestoreCursor() { CursorX = Clamp(_savedX, 0, _cols - 1); CursorY = Clamp(_savedY, 0, _rows - 1); _wrapPending = false; }

    private void SetScrollRegion()
    {
        // ESC[5;20r on 24 rows sets rows 4..19 (0-based) and homes the cursor to column 0 of row
        // 4. Missing values default to the first and last row, and a region under two rows resets
        // to the full screen without moving the cursor.
        int top = Param(0, 1) - 1;
        int bottom = Param(1, _rows) - 1;
        if (top < 0) top = 0;
        if (bottom >= _rows) bottom = _rows - 1;
        if (top < bottom) { _scrollTop = top; _scrollBottom = bottom; CursorX = 0; CursorY = top; }
        else { _scrollTop = 0; _scrollBottom = _rows - 1; }
    }

    private void EraseInDisplay(int mode)
    {
        // Mode 0 clears from the cursor to the end and mode 1 from the start through the cursor
        // cell, while modes 2 and 3 clear the whole screen. Scrollback is kept in every mode, and
        // other mode values clear nothing.
        switch (mode)
        {
            case 0: // od kursora do końca ekranu
                EraseInLine(0);
                for (int y = CursorY + 1; y < _rows; y++) ClearLine(y);
                break;
            case 1: // od początku do kursora
                EraseInLine(1);
                for (int y = 0; y < CursorY; y++) ClearLine(y);
                break;
            case 2: // cały ekran
            case 3: // cały ekran + historia (traktowane tak samo)
                for (int y = 0; y < _rows; y++) ClearLine(y);
                break;
        }
        Version++;
    }

    private void EraseInLine(int mode)
    {
        int from, to;
        // Mode 1 includes the cursor cell, and every value other than 0 or 1 clears the whole
        // line. Cleared cells get default colours, not the current background.
        switch (mode)
        {
            case 0: from = CursorX; to = _cols - 1; break;
            case 1: from = 0; to = CursorX; break;
            default: from = 0; to = _cols - 1; break;
        }
        for (int x = from; x <= to && x < _cols; x++)
            _screen[x, CursorY] = new TerminalCell { Ch = ' ' };
        Version++;
    }

    private void EraseChars(int n)
    {
        // Blanks n cells starting at the cursor without shifting the rest, and stops at the right
        // edge.
        for (int x = 0; x < n && CursorX + x < _cols; x++)
            _screen[CursorX + x, CursorY] = new TerminalCell { Ch = ' ' };
        Version++;
    }

    private void DeleteChars(int n)
    {
        // Cells right of the cursor move left by n and the freed tail is filled with blanks. With
        // n=2 at column 5, column 7 moves to 5, and columns left of the cursor are untouched.
        for (int x = CursorX; x < _cols; x++)
            _screen[x, CursorY] = x + n < _cols ? _screen[x + n, CursorY] : BlankCell();
        Version++;
    }

    private void InsertChars(int n)
    {
        // Runs right to left so each source cell is read before it is overwritten. Cells pushed
        // past the right edge are lost, and the n cells at the cursor become blank.
        for (int x = _cols - 1; x >= CursorX; x--)
            _screen[x, CursorY] = x - n >= CursorX ? _screen[x - n, CursorY] : BlankCell();
        Version++;
    }

    private void InsertLines(int n)
    {
        // Acts only inside the scroll region. With the cursor on row 3, bottom 5 and n=1, row 5
        // takes row 4, row 4 takes row 3 and row 3 becomes blank.
        if (CursorY < _scrollTop || CursorY > _scrollBottom) return;
        for (int y = _scrollBottom; y >= CursorY; y--)
        {
            int src = y - n;
            for (int x = 0; x < _cols; x++)
                _screen[x, y] = src >= CursorY ? _screen[x, src] : BlankCell();
        }
        Version++;
    }

    private void DeleteLines(int n)
    {
        // With the cursor on row 3, bottom 5 and n=1, row 3 takes row 4, row 4 takes row 5 and row
        // 5 becomes blank. Rows below the region never move up into it.
        if (CursorY < _scrollTop || CursorY > _scrollBottom) return;
        for (int y = CursorY; y <= _scrollBottom; y++)
        {
            int src = y + n;
            for (int x = 0; x < _cols; x++)
                _screen[x, y] = src <= _scrollBottom ? _screen[x, src] : BlankCell();
        }
        Version++;
    }

    private void ScrollUp(int n)
    {
        // More lines than the region holds scroll the same as the region's height.
        n = Math.Min(n, _scrollBottom - _scrollTop + 1);
        // A region of rows 2..10 holds 9 rows, so n=20 scrolls it 9 times and leaves it entirely
        // blank.
        for (int i = 0; i < n; i++)
        {
            // pełnoekranowe przewijanie odkłada wiersz wyrzucany u góry do historii
            if (_scrollTop == 0 && _scrollBottom == _rows - 1)
            {
                var line = new TerminalCell[_cols];
                for (int x = 0; x < _cols; x++) line[x] = _screen[x, 0];
                _scrollback.Add(line);
                // Removing index 0 keeps only the newest MaxScrollback lines.
                if (_scrollback.Count > MaxScrollback) _scrollback.RemoveAt(0);
            }

            for (int y = _scrollTop; y < _scrollBottom; y++)
                for (int x = 0; x < _cols; x++)
                    _screen[x, y] = _screen[x, y + 1];
            for (int x = 0; x < _cols; x++)
                _screen[x, _scrollBottom] = BlankCell();
        }
        Version++;
    }

    /// <summary>
    /// Each step moves rows down by one inside the region and blanks the top row. Nothing goes to
    /// the scrollback.
    /// </summary>
    private void ScrollDown(int n)
    {
        n = Math.Min(n, _scrollBottom - _scrollTop + 1);
        for (int i = 0; i < n; i++)
        {
            for (int y = _scrollBottom; y > _scrollTop; y--)
                for (int x = 0; x < _cols; x++)
                    _screen[x, y] = _screen[x, y - 1];
            for (int x = 0; x < _cols; x++)
                _screen[x, _scrollTop] = BlankCell();
        }
        Version++;
    }

    /// <summary>
    /// Does not bump Version, which is left to its caller.
    /// </summary>
    private void ClearLine(int y)
    {
        for (int x = 0; x < _cols; x++)
            _screen[x, y] = BlankCell();
    }

    private static TerminalCell BlankCell() => new() { Ch = ' ' };

    /// <summary>
    /// Assumes lo &lt;= hi, which Resize ensures by keeping at least 2 columns and 1 row.
    /// </summary>
    private static int Clamp(int v, int lo, int hi) => v < lo ? lo : (v > hi ? hi : v);
}
