// Stand-in for Microsoft Word and its interop assembly: there is no Office and no COM here. Only
// the members that the programs call, working on a .docx with DocumentFormat.OpenXml: text, find
// and replace, and tables are real; formatting is plain. Saving as PDF goes through LibreOffice,
// which also reads the .doc files that are only converted.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Microsoft.Office.Interop.Word
{
    public enum WdSaveFormat { wdFormatDocumentDefault = 16, wdFormatPDF = 17 }
    public enum WdFindWrap { wdFindStop = 0, wdFindContinue = 1 }
    public enum WdReplace { wdReplaceNone = 0, wdReplaceOne = 1, wdReplaceAll = 2 }
    public enum WdReadingOrder { wdReadingOrderRtl = 0, wdReadingOrderLtr = 1 }
    public enum WdRulerStyle { wdAdjustNone = 0, wdAdjustSameWidth = 3 }
    public enum WdStyleType { wdStyleTypeParagraph = 1 }
    public enum WdParagraphAlignment { wdAlignParagraphLeft = 0, wdAlignParagraphCenter = 1, wdAlignParagraphRight = 2, wdAlignParagraphJustify = 3 }
    public enum WdStoryType
    {
        wdMainTextStory = 1, wdTextFrameStory = 5, wdEvenPagesHeaderStory = 6, wdPrimaryHeaderStory = 7, wdEvenPagesFooterStory = 8,
        wdPrimaryFooterStory = 9, wdFirstPageHeaderStory = 10, wdFirstPageFooterStory = 11
    }

    public class Application
    {
        public bool ShowAnimation { get; set; }
        public bool Visible { get; set; }
        public Documents Documents { get; }
        public Document ActiveDocument { get; internal set; }

        public Selection Selection => new Selection(this);

        public Application()
        {
            Documents = new Documents(this);
        }

        /// <summary>
        /// Quit does nothing in this stub, unlike Word, which closes the application and can save
        /// open documents as SaveChanges asks.
        /// </summary>
        public void Quit(ref object SaveChanges, ref object OriginalFormat, ref object RouteDocument) { }
    }

    /// <summary>
    /// Nothing is selected here: the selection is the active document's main text.
    /// </summary>
    public class Selection
    {
        private readonly Application application;

        internal Selection(Application application)
        {
            this.application = application;
        }

        public Range FormattedText => application.ActiveDocument.Range();
    }

    public class Documents
    {
        private readonly Application application;

        internal Documents(Application application)
        {
            this.application = application;
        }

        /// <summary>
        /// A new document made from the file at Template.
        /// </summary>
        public Document Add(object Template)
        {
            application.ActiveDocument = new Document(Convert.ToString(Template));
            return application.ActiveDocument;
        }

        public Document Open(object FileName)
        {
            return Add(FileName);
        }
    }

    public class Document
    {
        private readonly string source;
        private MemoryStream stream;
        private WordprocessingDocument package;

        internal Document(string source)
        {
            this.source = source;
            // A .doc is not loaded in this stub, so anything that reaches Body throws on it; Word
            // opens and edits .doc files.
            if (!Path.GetExtension(source).Equals(".doc", StringComparison.OrdinalIgnoreCase))
                Load(File.ReadAllBytes(source));
        }

        private void Load(byte[] bytes)
        {
            stream = new MemoryStream();
            stream.Write(bytes, 0, bytes.Length);
            stream.Position = 0;
            package = WordprocessingDocument.Open(stream, true);
        }

        /// <summary>
        /// Writes the document as a .docx file. Mono's packaging writes a package whole only when
        /// it is closed, so the document is closed and opened again.
        /// </summary>
        private void Write(string path)
        {
            package.Dispose();
            byte[] bytes = stream.ToArray();
            File.WriteAllBytes(path, bytes);
            Load(bytes);
        }

        internal W.Body Body => package.MainDocumentPart.Document.Body;

        public Range Range() => new Range(Body, WdStoryType.wdMainTextStory);

        /// <summary>
        /// This stub's Tables holds none of the document's tables and only offers Add, unlike
        /// Word's collection, which lists them.
        /// </summary>
        public Tables Tables => new Tables();

        /// <summary>
        /// The main text, then each header and footer that the sections name.
        /// </summary>
        public IEnumerable<Range> StoryRanges
        {
            get
            {
                yield return Range();
                MainDocumentPart main = package.MainDocumentPart;
                HashSet<string> seen = new HashSet<string>();
                foreach (W.HeaderFooterReferenceType reference in main.Document.Descendants<W.HeaderFooterReferenceType>())
                {
                    if (!seen.Add(reference.Id))
                        continue;
                    OpenXmlPart part = main.GetPartById(reference.Id);
                    bool header = reference is W.HeaderReference;
                    W.HeaderFooterValues type = reference.Type?.Value ?? W.HeaderFooterValues.Default;
                    WdStoryType story = type == W.HeaderFooterValues.First ? (header ? WdStoryType.wdFirstPageHeaderStory : WdStoryType.wdFirstPageFooterStory)
                        : type == W.HeaderFooterValues.Even ? (header ? WdStoryType.wdEvenPagesHeaderStory : WdStoryType.wdEvenPagesFooterStory)
                        : header ? WdStoryType.wdPrimaryHeaderStory : WdStoryType.wdPrimaryFooterStory;
                    yield return new Range(part.RootElement, story);
                }
            }
        }

        public void SaveAs2(ref object FileName)
        {
            object format = WdSaveFormat.wdFormatDocumentDefault;
            SaveAs2(ref FileName, ref format);
        }

        /// <summary>
        /// Saves as .docx, or as PDF through LibreOffice.
        /// </summary>
        public void SaveAs2(ref object FileName, ref object FileFormat)
        {
            string target = Convert.ToString(FileName);
            if (!(FileFormat is WdSaveFormat format && format == WdSaveFormat.wdFormatPDF))
            {
                Write(target);
                return;
            }
            if (package == null)
                LibreOffice.ConvertToPdf(Path.GetExtension(source), copy => File.Copy(source, copy), target);
            else
                LibreOffice.ConvertToPdf(".docx", Write, target);
        }

        /// <summary>
        /// Close ignores SaveChanges in this stub and never writes the file, unlike Word, which
        /// saves when asked to.
        /// </summary>
        public void Close(ref object SaveChanges, ref object OriginalFormat, ref object RouteDocument)
        {
            package?.Dispose();
        }
    }

    /// <summary>
    /// The paragraphs of a story, a text box, a table or a cell; after Find.Execute has found its
    /// text, just that match.
    /// </summary>
    public class Range
    {
        internal readonly OpenXmlElement Root;
        internal W.Paragraph At;
        internal int Start, Length;

        internal Range(OpenXmlElement root, WdStoryType storyType)
        {
            Root = root;
            StoryType = storyType;
            Find = new Find(this);
        }

        public WdStoryType StoryType { get; }
        /// <summary>
        /// Always null in this stub, unlike Word, which links further ranges of the same story
        /// type; StoryRanges lists each header and footer itself instead.
        /// </summary>
        public Range NextStoryRange => null;
        public Find Find { get; }
        public ParagraphFormat ParagraphFormat => new ParagraphFormat(this);
        public Columns Columns => new Columns(Root as W.Table);

        /// <summary>
        /// The text boxes of the story, each a shape.
        /// </summary>
        public ShapeRange ShapeRange => new ShapeRange(Root.Descendants<W.TextBoxContent>().Select(box => new Shape(new Range(box, WdStoryType.wdTextFrameStory))).ToList());

        /// <summary>
        /// The range's own paragraphs: those in text boxes belong to the boxes.
        /// </summary>
        internal List<W.Paragraph> Paragraphs => Root.Descendants<W.Paragraph>().Where(p => p.Ancestors<W.TextBoxContent>().FirstOrDefault() == (Root as W.TextBoxContent)).ToList();

        public string Text
        {
            // The text joins paragraphs with \r but has no final paragraph mark, unlike Word's.
            get { return At != null ? TextOf(At).Substring(Start, Length) : string.Join("\r", Paragraphs.Select(TextOf)); }
            set
            {
                List<W.Paragraph> paragraphs = Paragraphs;
                foreach (W.Paragraph extra in paragraphs.Skip(1))
                    extra.Remove();
                W.Paragraph paragraph = paragraphs[0];
                Edit(paragraph, 0, TextOf(paragraph).Length, value);
            }
        }

        /// <summary>
        /// Select and set_Style do nothing in this stub, unlike Word, which selects the range or
        /// applies the style.
        /// </summary>
        public void Select() { }

        public void set_Style(ref object Style) { }

        internal static string TextOf(W.Paragraph paragraph)
        {
            return string.Concat(paragraph.Descendants<W.Text>().Where(t => t.Ancestors<W.Paragraph>().First() == paragraph).Select(t => t.Text));
        }

        /// <summary>
        /// Replaces length characters from start of the paragraph's text, across its runs.
        /// </summary>
        internal static void Edit(W.Paragraph paragraph, int start, int length, string replacement)
        {
            List<W.Text> texts = paragraph.Descendants<W.Text>().Where(t => t.Ancestors<W.Paragraph>().First() == paragraph).ToList();
            if (texts.Count == 0)
            {
                paragraph.AppendChild(new W.Run(new W.Text(replacement) { Space = SpaceProcessingModeValues.Preserve }));
                return;
            }
            int offset = 0;
            bool placed = false;
            foreach (W.Text text in texts)
            {
                string value = text.Text;
                int textStart = offset;
                offset += value.Length;
                int from = Math.Max(start, textStart) - textStart, to = Math.Min(start + length, offset) - textStart;
                // The replacement goes into the text where start falls, or the last one.
                bool here = !placed && textStart <= start && (start < offset || text == texts.Last());
                if (to <= from && !here)
                    continue;
                if (to <= from)
                    from = to = start - textStart;
                text.Text = value.Substring(0, from) + (here ? replacement : "") + value.Substring(to);
                text.Space = SpaceProcessingModeValues.Preserve;
                placed |= here;
            }
        }
    }

    public class ShapeRange : IEnumerable<Shape>
    {
        private readonly List<Shape> shapes;

        internal ShapeRange(List<Shape> shapes)
        {
            this.shapes = shapes;
        }

        public int Count => shapes.Count;
        public IEnumerator<Shape> GetEnumerator() => shapes.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Shape
    {
        internal Shape(Range text)
        {
            TextFrame = new TextFrame(text);
        }

        public TextFrame TextFrame { get; }
    }

    public class TextFrame
    {
        internal TextFrame(Range text)
        {
            TextRange = text;
        }

        /// <summary>
        /// -1 (true) when the box holds text, else 0.
        /// </summary>
        public int HasText => TextRange.Text.Replace("\r", "") != "" ? -1 : 0;
        public Range TextRange { get; }
    }

    public class ParagraphFormat
    {
        private readonly Range range;

        internal ParagraphFormat(Range range)
        {
            this.range = range;
        }

        public WdParagraphAlignment Alignment
        {
            set
            {
                W.JustificationValues justification = value == WdParagraphAlignment.wdAlignParagraphCenter ? W.JustificationValues.Center
                    : value == WdParagraphAlignment.wdAlignParagraphRight ? W.JustificationValues.Right
                    : value == WdParagraphAlignment.wdAlignParagraphJustify ? W.JustificationValues.Both : W.JustificationValues.Left;
                foreach (W.Paragraph paragraph in range.Paragraphs)
                {
                    W.ParagraphProperties properties = paragraph.ParagraphProperties ?? paragraph.PrependChild(new W.ParagraphProperties());
                    properties.Justification = new W.Justification { Val = justification };
                }
            }
        }

        /// <summary>
        /// Kept plain: the text keeps its reading order.
        /// </summary>
        public WdReadingOrder ReadingOrder { set { } }
    }

    public class Columns
    {
        private readonly W.Table table;

        internal Columns(W.Table table)
        {
            this.table = table;
        }

        /// <summary>
        /// The table's column at a position counted from 1.
        /// </summary>
        public Column this[int Index] => new Column(table, Index - 1);
    }

    public class Column
    {
        private readonly W.Table table;
        private readonly int index;

        internal Column(W.Table table, int index)
        {
            this.table = table;
            this.index = index;
        }

        /// <summary>
        /// Sets the column's width in points.
        /// </summary>
        public void SetWidth(float ColumnWidth, WdRulerStyle RulerStyle)
        {
            // RulerStyle is ignored in this stub, so the other columns keep their widths even
            // where Word would adjust them.
            string twips = ((int)(ColumnWidth * 20)).ToString();
            table.GetFirstChild<W.TableGrid>().Elements<W.GridColumn>().ElementAt(index).Width = twips;
            foreach (W.TableRow row in table.Elements<W.TableRow>())
                row.Elements<W.TableCell>().ElementAt(index).TableCellProperties.TableCellWidth = new W.TableCellWidth { Width = twips, Type = W.TableWidthUnitValues.Dxa };
        }
    }

    public class Replacement
    {
        public string Text { get; set; }
        public void ClearFormatting() { }
    }

    public class Find
    {
        private readonly Range range;

        internal Find(Range range)
        {
            this.range = range;
        }

        public string Text { get; set; }
        public Replacement Replacement { get; } = new Replacement();
        /// <summary>
        /// Wrap is stored, but Execute never reads it and never wraps, unlike Word with
        /// wdFindContinue, which goes on from the start.
        /// </summary>
        public WdFindWrap Wrap { get; set; }
        public void ClearFormatting() { }

        /// <summary>
        /// Finds FindText (else Text) without regard to case, unless MatchCase is true. With
        /// Replace wdReplaceAll every match in the range becomes ReplaceWith (else
        /// Replacement.Text); otherwise the range narrows to the next match after it.
        /// </summary>
        public bool Execute(object FindText = null, object MatchCase = null, object MatchWholeWord = null, object MatchWildcards = null,
            object MatchSoundsLike = null, object MatchAllWordForms = null, object Forward = null, object Wrap = null, object Format = null,
            object ReplaceWith = null, object Replace = null, object MatchKashida = null, object MatchDiacritics = null,
            object MatchAlefHamza = null, object MatchControl = null)
        {
            string text = FindText as string ?? Text;
            // MatchWholeWord, MatchWildcards, Forward and the other match options are ignored in
            // this stub, unlike Word, which honors them; a match here never spans paragraphs.
            StringComparison comparison = MatchCase is bool matchCase && matchCase ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
            if (string.IsNullOrEmpty(text))
                return false;
            // Unlike Word, wdReplaceOne replaces nothing in this stub: it only finds the next
            // match, as a call without Replace does.
            if (Replace is WdReplace replace && replace == WdReplace.wdReplaceAll)
            {
                string replacement = ReplaceWith as string ?? Replacement.Text ?? "";
                bool found = false;
                foreach (W.Paragraph paragraph in range.Paragraphs)
                    for (int at = Range.TextOf(paragraph).IndexOf(text, comparison); at >= 0; at = Range.TextOf(paragraph).IndexOf(text, at + replacement.Length, comparison))
                    {
                        Range.Edit(paragraph, at, text.Length, replacement);
                        found = true;
                    }
                return found;
            }
            List<W.Paragraph> paragraphs = range.Paragraphs;
            int first = range.At == null ? 0 : paragraphs.IndexOf(range.At);
            for (int i = Math.Max(first, 0); i < paragraphs.Count; i++)
            {
                int from = range.At != null && i == first ? range.Start + range.Length : 0;
                int at = Range.TextOf(paragraphs[i]).IndexOf(text, Math.Min(from, Range.TextOf(paragraphs[i]).Length), comparison);
                if (at >= 0)
                {
                    range.At = paragraphs[i];
                    range.Start = at;
                    range.Length = text.Length;
                    return true;
                }
            }
            return false;
        }

        public bool Execute(ref object FindText, ref object MatchCase, ref object MatchWholeWord, ref object MatchWildcards,
            ref object MatchSoundsLike, ref object MatchAllWordForms, ref object Forward, ref object Wrap, ref object Format,
            ref object ReplaceWith, ref object Replace, ref object MatchKashida, ref object MatchDiacritics,
            ref object MatchAlefHamza, ref object MatchControl)
        {
            return Execute(FindText, MatchCase, MatchWholeWord, MatchWildcards, MatchSoundsLike, MatchAllWordForms, Forward, Wrap,
                Format, ReplaceWith, Replace, MatchKashida, MatchDiacritics, MatchAlefHamza, MatchControl);
        }
    }

    public class Tables
    {
        /// <summary>
        /// A table of empty cells in the range's place: the paragraph is split around the range.
        /// The range is left after the table.
        /// </summary>
        public Table Add(Range Range, int NumRows, int NumColumns)
        {
            W.Paragraph paragraph = Range.At ?? Range.Paragraphs.Last();
            int start = Range.At != null ? Range.Start : Range.TextOf(paragraph).Length;
            int end = start + (Range.At != null ? Range.Length : 0);
            W.Paragraph after = (W.Paragraph)paragraph.CloneNode(true);
            Range.Edit(paragraph, start, Range.TextOf(paragraph).Length - start, "");
            Range.Edit(after, 0, end, "");
            W.Table table = new W.Table(new W.TableProperties(new W.TableWidth { Width = "0", Type = W.TableWidthUnitValues.Auto }),
                new W.TableGrid(Enumerable.Range(0, NumColumns).Select(c => new W.GridColumn { Width = "2000" })));
            for (int r = 0; r < NumRows; r++)
                table.AppendChild(new W.TableRow(Enumerable.Range(0, NumColumns).Select(c =>
                    new W.TableCell(new W.TableCellProperties(new W.TableCellWidth { Width = "2000", Type = W.TableWidthUnitValues.Dxa }), new W.Paragraph()))));
            paragraph.InsertAfterSelf(table);
            table.InsertAfterSelf(after);
            if (Range.TextOf(paragraph) == "" && !paragraph.Descendants<W.Drawing>().Any())
                paragraph.Remove();
            Range.At = after;
            Range.Start = Range.Length = 0;
            return new Table(table);
        }
    }

    public class Table
    {
        private readonly W.Table table;

        internal Table(W.Table table)
        {
            this.table = table;
            Borders = new Borders(table);
        }

        public Borders Borders { get; }
        public Range Range => new Range(table, WdStoryType.wdMainTextStory);

        /// <summary>
        /// The cell at a row and column counted from 1.
        /// </summary>
        public Cell Cell(int Row, int Column)
        {
            return new Cell(new Range(table.Elements<W.TableRow>().ElementAt(Row - 1).Elements<W.TableCell>().ElementAt(Column - 1), WdStoryType.wdMainTextStory));
        }
    }

    public class Borders
    {
        private readonly W.Table table;

        internal Borders(W.Table table)
        {
            this.table = table;
        }

        /// <summary>
        /// Non-zero draws single lines around and between all cells.
        /// </summary>
        public int Enable
        {
            set
            {
                table.GetFirstChild<W.TableProperties>().TableBorders = value == 0 ? null : new W.TableBorders(
                    new W.TopBorder { Val = W.BorderValues.Single, Size = 4 }, new W.LeftBorder { Val = W.BorderValues.Single, Size = 4 },
                    new W.BottomBorder { Val = W.BorderValues.Single, Size = 4 }, new W.RightBorder { Val = W.BorderValues.Single, Size = 4 },
                    new W.InsideHorizontalBorder { Val = W.BorderValues.Single, Size = 4 }, new W.InsideVerticalBorder { Val = W.BorderValues.Single, Size = 4 });
            }
        }
    }

    public class Cell
    {
        internal Cell(Range range)
        {
            Range = range;
        }

        public Range Range { get; }
    }
}
