using LiteDB;

namespace CalmeRel
{
    /// <summary>
    /// Transactions on the program's one database, for writes that span several repositories.
    /// </summary>
    public static class Context
    {
        public static ILiteDatabase Database { get; set; }

        public static bool BeginTrans() => Database.BeginTrans();

        public static bool Commit() => Database.Commit();
    }
}
