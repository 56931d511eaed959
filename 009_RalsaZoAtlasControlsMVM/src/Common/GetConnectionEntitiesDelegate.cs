/*
 * Returns, as a list, the metadata entities of the named connection.
 */
using RalsaZo.Atlas.Common.Metadata;
using System.Collections.Generic;

namespace RalsaZo.Atlas.Controls.MVM.Common
{
	public delegate List<Entity> GetConnectionEntitiesDelegate(string connectionName);
}
