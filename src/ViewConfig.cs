/// <summary>
/// Data read from a batch XML file: tag-to-property mappings and view settings.
/// </summary>
public class Mapping
{
  public string FromTag;
  public string ToProperty;
  
}

public class ViewConfig
{
  public string Name;
  public string Filename;
  public int Granularity;
  public Mapping[] DataMapping;
  
}
