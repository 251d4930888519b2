/*
 * Passes the given positions and UserManager.Instance to the PositionCapCheckMessageBuilder base
 * constructor and adds no behaviour of its own.
 */
using System.Collections.Generic;

namespace CALRIRIX.Business.Positions
{
    public class DeletePositionCapCheckMessageBuilder : PositionCapCheckMessageBuilder
    {
        public DeletePositionCapCheckMessageBuilder ( IList<IL2Position> positions ) : base ( positions, UserManager.Instance)
        {
        }
    }
}
