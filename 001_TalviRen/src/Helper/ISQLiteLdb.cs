/*
 * Contract that supplies an asynchronous SQLite connection.
 */
using SQLite;

namespace TalviRen.Helper
{
	public interface ISQLiteLdb
	{
		SQLiteAsyncConnection GetConnection();
	}
}
