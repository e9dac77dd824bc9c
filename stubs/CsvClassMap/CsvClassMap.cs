// Stand-in for CsvHelper's old name of a class map: the served CsvHelper calls it ClassMap<T>.
namespace CsvHelper.Configuration
{
    public abstract class CsvClassMap<T> : ClassMap<T> { }
}
