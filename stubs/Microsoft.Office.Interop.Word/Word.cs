// Stand-in for Microsoft Word and its interop assembly: there is no Office and no COM here. Only
// the members that the programs call.
using System;
using System.Collections.Generic;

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
        wdMainTextStory = 1, wdEvenPagesHeaderStory = 6, wdPrimaryHeaderStory = 7, wdEvenPagesFooterStory = 8,
        wdPrimaryFooterStory = 9, wdFirstPageHeaderStory = 10, wdFirstPageFooterStory = 11
    }

    public class Application
    {
        public bool ShowAnimation { get; set; }
        public bool Visible { get; set; }
        public Documents Documents { get; }
        public Document ActiveDocument { get; internal set; }
        public Selection Selection { get; }

        public Application()
        {
            Documents = new Documents(this);
            Selection = new Selection();
        }

        public void Quit(ref object SaveChanges, ref object OriginalFormat, ref object RouteDocument) { }
    }

    public class Documents
    {
        private readonly Application application;

        internal Documents(Application application)
        {
            this.application = application;
        }

        public Document Add(object Template)
        {
            throw new NotSupportedException("The Word stand-in does not open documents yet.");
        }

        public Document Open(object FileName)
        {
            return Add(FileName);
        }
    }

    public class Document
    {
        public IEnumerable<Range> StoryRanges => throw new NotSupportedException();
        public Tables Tables => throw new NotSupportedException();
        public Range Range() => throw new NotSupportedException();
        public void SaveAs2(ref object FileName) => throw new NotSupportedException();
        public void SaveAs2(ref object FileName, ref object FileFormat) => throw new NotSupportedException();
        public void Close(ref object SaveChanges, ref object OriginalFormat, ref object RouteDocument) { }
    }

    public class Selection
    {
        public Range FormattedText => throw new NotSupportedException();
    }

    public class Range
    {
        public string Text { get; set; }
        public WdStoryType StoryType { get; }
        public Range NextStoryRange { get; }
        public List<Shape> ShapeRange { get; } = new List<Shape>();
        public Find Find { get; }
        public ParagraphFormat ParagraphFormat { get; } = new ParagraphFormat();
        public List<Column> Columns { get; }
        public void Select() { }
        public void set_Style(ref object Style) { }
    }

    public class Shape
    {
        public TextFrame TextFrame { get; }
    }

    public class TextFrame
    {
        public int HasText { get; }
        public Range TextRange { get; }
    }

    public class ParagraphFormat
    {
        public WdParagraphAlignment Alignment { get; set; }
        public WdReadingOrder ReadingOrder { get; set; }
    }

    public class Column
    {
        public void SetWidth(float ColumnWidth, WdRulerStyle RulerStyle) { }
    }

    public class Replacement
    {
        public string Text { get; set; }
        public void ClearFormatting() { }
    }

    public class Find
    {
        public string Text { get; set; }
        public Replacement Replacement { get; } = new Replacement();
        public WdFindWrap Wrap { get; set; }
        public void ClearFormatting() { }

        public bool Execute(object FindText = null, object MatchCase = null, object MatchWholeWord = null, object MatchWildcards = null,
            object MatchSoundsLike = null, object MatchAllWordForms = null, object Forward = null, object Wrap = null, object Format = null,
            object ReplaceWith = null, object Replace = null, object MatchKashida = null, object MatchDiacritics = null,
            object MatchAlefHamza = null, object MatchControl = null)
        {
            throw new NotSupportedException();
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
        public Table Add(Range Range, int NumRows, int NumColumns) => throw new NotSupportedException();
    }

    public class Table
    {
        public Borders Borders { get; } = new Borders();
        public Range Range { get; }
        public Cell Cell(int Row, int Column) => throw new NotSupportedException();
    }

    public class Borders
    {
        public int Enable { get; set; }
    }

    public class Cell
    {
        public Range Range { get; }
    }
}
