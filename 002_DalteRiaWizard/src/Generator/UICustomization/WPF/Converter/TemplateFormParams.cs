namespace DalteRia.Wizard.Generator.UICustomization.WPF.Converter
{
    /// <summary>
    /// The five start parameters of a WPF form template, in the order they are given.
    /// </summary>
    public class TemplateFormParams<T1, T2, T3, T4, T5>
    {
        public TemplateFormParams(T1 item1, T2 item2, T3 item3, T4 item4, T5 item5)
        {
            Item1 = item1;
            Item2 = item2;
            Item3 = item3;
            Item4 = item4;
            Item5 = item5;
        }

        public T1 Item1 { get; private set; }
        public T2 Item2 { get; private set; }
        public T3 Item3 { get; private set; }
        public T4 Item4 { get; private set; }
        public T5 Item5 { get; private set; }
    }
}
