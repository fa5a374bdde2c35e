namespace Synth
{
    /// <summary>
    /// Allpass-Objekt für Window1.Test. Niemand ruft Mitglieder davon auf; die Allpass-Filter
    /// selbst stehen in MakeKlang (Window1.MakeKlang.Filter.cs).
    /// </summary>
    public class Allpass
    {
    }
}
