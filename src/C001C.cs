/// <summary>
/// Plain data holder of one int and six string properties, with no behavior.
/// </summary>
public class C001C
{
    public int C101 { get; set; }
    public string C102 { get; set; }
    public string C103 { get; set; }
    public string C104 { get; set; }
    public string C105 { get; set; }
    public string C106 { get; set; }
    public string C112 { get; set; }
}
