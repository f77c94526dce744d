namespace AddressSpaceStorage
{
  public enum EProvider
  {
    Sql,
    SqlCe,
    /// <summary> The database file that Data Source names (009 asks for it); SqlDalFactory has no connection for it </summary>
    GDB,
    /// <summary> PostgreSQL, through Npgsql </summary>
    PostgreSql,
    /// <summary> SQL Server, the same as Sql </summary>
    SqlServer = Sql
  }
}
