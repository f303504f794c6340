using System;
using MS.Internal.Mita.Foundation;
using MS.Internal.Mita.Input;

// Binds to the focused edit control, turns the Japanese IME on, types romaji, reads the
// composition and the candidates, commits, and prints what the control got.
static class Program
{
    static int Main(string[] args)
    {
        UIObject edit = UIObject.Focused;
        if (edit == null)
        {
            Console.Error.WriteLine("No window has the focus: point MITA_DESKTOP at a desktop file (001_MS/example/desktop.txt).");
            return 1;
        }
        InputMethod ime = new InputMethod(edit, MicrosoftIme.JapaneseDefaultIme, true);
        ime.SendKeys(args.Length > 0 ? args[0] : "nihongo");
        Console.WriteLine("typed:     {0}", ime.Composition.Text);
        ime.Convert();
        CompositionClauses clauses = ime.Composition.Clauses;
        for (int i = 0; i < clauses.Count; i++)
        {
            Console.WriteLine("clause {0}:  {1} ({2}, {3})", i, clauses[i].Text, clauses[i].ReadingText, clauses[i].Status);
        }
        CandidateItems items = ime.GetCandidateWindow().Items;
        for (int i = 0; i < items.Count; i++)
        {
            Console.WriteLine("candidate: {0}{1}", items[i].Text, i + 1 == items.SelectedIndex ? " (selected)" : "");
        }
        ime.FinalizeComposition();
        Console.WriteLine("committed: {0}", edit.Name);
        return 0;
    }
}
