using System;
using System.Collections;

namespace ZALRELIN.Device
{
	/// <summary>
	/// Besides ICollection, this offers lookups that can descend into each node's Children when
	/// recursion is true. With recursion false, only this level is searched.
	/// </summary>
	public interface IDeviceNodeInfoList : ICollection
	{
        /// <summary>
        /// Finds the specified identifier.
        /// </summary>
        /// <param name="Id">The identifier.</param>
        /// <param name="recursion">if set to <c>true</c> [recursion].</param>
        /// <returns></returns>
        IDeviceNodeInfo Find(String Id, Boolean recursion);

        /// <summary>
        /// Finds the specified class identifier.
        /// </summary>
        /// <param name="classId">The class identifier.</param>
        /// <param name="subClassId">The sub class identifier.</param>
        /// <param name="protId">The prot identifier.</param>
        /// <param name="recursion">if set to <c>true</c> [recursion].</param>
        /// <returns></returns>
        IDeviceNodeInfo Find(int classId, int subClassId, int protId, Boolean recursion);

        /// <summary>
        /// Finds the specified class unique identifier.
        /// </summary>
        /// <param name="classGuid">The class unique identifier.</param>
        /// <param name="recursion">if set to <c>true</c> [recursion].</param>
        /// <returns></returns>
        IDeviceNodeInfo Find(Guid classGuid, Boolean recursion);

        /// <summary>
        /// Finds the specified class unique identifier.
        /// </summary>
        /// <param name="classGuid">The class unique identifier.</param>
        /// <param name="classId">The class identifier.</param>
        /// <param name="subClassId">The sub class identifier.</param>
        /// <param name="protId">The prot identifier.</param>
        /// <param name="recursion">if set to <c>true</c> [recursion].</param>
        /// <returns></returns>
        IDeviceNodeInfo Find(Guid classGuid, int classId, int subClassId, int protId, Boolean recursion);

        /// <summary>
        /// Gets the <see cref="IDeviceNodeInfo" /> at the specified index.
        /// </summary>
        /// <value>
        /// The <see cref="IDeviceNodeInfo" />.
        /// </value>
        /// <param name="index">The index.</param>
        /// <returns></returns>
        IDeviceNodeInfo this[int index]
        {
            // Read-only by index. Any change to the contents comes from the owning node, not
            // through this list.
            get;
        }
	}
}
