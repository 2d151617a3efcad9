class ProcessedByFody
{
    internal const string FodyVersion = "6.0.5.0";

    internal const string Costura = "4.1.0.0";
}
