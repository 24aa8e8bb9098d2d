/*
 * Accumulates ESC/POS printer commands and text in a byte buffer for one print job, then hands
 * them out as an array through Build. Formatting methods emit mode commands around text written by
 * WriteLine. Layout helpers such as Center, Wrap, PadRight and BoxContent compute spacing from the
 * character width given at construction. All text passes through AddText, which strips accents and
 * unsupported characters before encoding to code page 850.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace KitchenLabelPrinter.Services
{
    /// <summary>
    /// Construtor de comandos ESC/POS para impressoras térmicas.
    /// </summary>
    public class EscPosBuilder
    {
        private readonly int _width;
        private readonly List<byte> _buffer = [];
        private readonly Encoding _encoding;

        private const byte ESC = 0x1B;

        public EscPosBuilder(int width = 42)
        {
            _width = width;
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            // Code page 850 is only resolvable after the code page provider is registered, so the
            // registration must come first.
            _encoding = Encoding.GetEncoding(850);
        }

        /// <summary>Inicializa a impressora.</summary>
        public void InitPrinter()
        {
            _buffer.Add(ESC);
            _buffer.Add((byte)'@');
        }

        /// <summary>Negrito ON.</summary>
        public void BoldOn()
        {
            AddBytes(ESC, (byte)'E', 1);
        }

        /// <summary>Negrito OFF.</summary>
        public void BoldOff()
        {
            AddBytes(ESC, (byte)'E', 0);
        }

        /// <summary>Dupla altura ON (dobra verticalmente a fonte).</summary>
        public void DoubleHeightOn()
        {
            // ESC ! 0x10 sets double height in Font A; ESC ! sets every print mode at once, so
            // this and ESC ! 0 also turn bold off.
            AddBytes(ESC, (byte)'!', 0x10);
        }

        /// <summary>Dupla altura OFF (volta para fonte normal).</summary>
        public void DoubleHeightOff()
        {
            AddBytes(ESC, (byte)'!', 0);
        }

        /// <summary>Seleciona a fonte condensada para reduzir a proeminência.</summary>
        public void DimOn()
        {
            AddBytes(ESC, (byte)'M', 1);  // Font B (condensada) - usado para reduzir a proeminência
        }

        /// <summary>Restaura fonte normal (volta para Font A).</summary>
        public void DimOff()
        {
            AddBytes(ESC, (byte)'M', 0);  // Font A (padrão)
        }

        public void WriteLine(string text)
        {
            AddText(text);
            Feed();
        }

        public void Center(string text)
        {
            // Integer halving rounds the left margin down: width 42 and an 11-character text give
            // 15 spaces; text wider than the line gets no padding and is not shortened.
            int pad = Math.Max(0, (_width - text.Length) / 2);
            WriteLine(new string(' ', pad) + text);
        }

        public void Wrap(string text, int indent)
        {
            string prefix = new(' ', indent);
            int maxLen = _width - indent;

            while (text.Length > maxLen)
            {
                // Cuts at the last space at or before maxLen, or hard-cuts at maxLen when no
                // usable space exists. Example: width 10, indent 0, text aaaa bbbb cccc breaks at
                // index 9 into aaaa bbbb and cccc.
                int cut = text.LastIndexOf(' ', maxLen);
                if (cut <= 0)
                {
                    cut = maxLen;
                }

                WriteLine(prefix + text.Substring(0, cut));
                text = text.Substring(cut).Trim();
            }

            WriteLine(prefix + text);
        }

        public void PadRight(string left, string right)
        {
            int space = _width - left.Length - right.Length;
            // At least one space is kept, so an over-long pair still prints separated, running
            // past the width.
            space = Math.Max(1, space);
            WriteLine(left + new string(' ', space) + right);
        }

        public void Feed(int lines = 1)
        {
            for (int i = 0; i < lines; i++)
            {
                _buffer.Add(0x0A);
            }
        }

        public void CutFeed(int lines)
        {
            for (int i = 0; i < lines; i++)
            {
                _buffer.Add(0x0A);
            }
        }

        /// <summary>Divisor em fonte condensada.</summary>
        public void Divider(string ch)
        {
            // Only the first character of ch is repeated across the full width.
            string line = new(ch[0], _width);
            DimOn();
            WriteLine(line);
            DimOff();
        }

        public void SectionHeader(string text)
        {
            BoldOn();
            WriteLine(text);
            BoldOff();
        }

        public void Box(string text)
        {
            BoldOn();
            WriteLine(new string('=', _width));
            Center(text);
            WriteLine(new string('=', _width));
            BoldOff();
        }

        public void BoxContent(string text)
        {
            // Texto recuado, com word-wrap se ultrapassar a largura
            var lines = new List<string>();
            var remaining = text;

            // Same wrapping rule as Wrap, but at width minus two, and each resulting line then
            // gets one leading space.
            while (remaining.Length > _width - 2)
            {
                int cut = remaining.LastIndexOf(' ', _width - 2);
                if (cut <= 0)
                {
                    cut = _width - 2;
                }

                lines.Add(remaining[..cut]);
                remaining = remaining[cut..].Trim();
            }

            lines.Add(remaining);

            foreach (var line in lines)
            {
                WriteLine(" " + line);
            }
        }

        public byte[] Build()
        {
            // Returns a new array, so later writes to the builder do not change bytes already
            // returned.
            return [.. _buffer];
        }

        /// <summary>
        /// FormD splits accented letters into a base letter plus a combining mark; the mark falls
        /// outside every kept range and is dropped, so é becomes e, and null input writes nothing.
        /// </summary>
        private void AddText(string text)
        {
            // Remove acentos antes de converter
            var normalized = (text ?? "").Normalize(NormalizationForm.FormD);
            var sb = new StringBuilder();
            foreach (var c in normalized)
            {
                if (c is >= ' ' and <= '~')
                {
                    sb.Append(c);  // Caracteres ASCII imprimíveis
                }
                else if (c == '\n')
                {
                    sb.Append(c);
                }
                else if (c is >= (char)192 and <= (char)255)
                {
                    // Only characters 192 to 255 without a decomposition survive here, such as ß
                    // or Ø, and are encoded to cp850; tabs, other control characters and 128 to
                    // 191 are dropped.
                    sb.Append(c);  // Extended ASCII cp850
                }
            }

            _buffer.AddRange(_encoding.GetBytes(sb.ToString()));
        }

        private void AddBytes(params byte[] bytes)
        {
            _buffer.AddRange(bytes);
        }
    }
}
