/*
 * Turns a PosKeeperEntry into a concrete subtype chosen by its PosKeeperOperation. A physical
 * holding becomes a PortfolioDefinition, an open position an OpenPositionDefinition and a working
 * order a WorkingOrderDefinition. A delete becomes a plain PosKeeperEntry, and any other operation
 * throws. GetPositions applies the same mapping to a sequence using the singleton user manager and
 * scale factor service.
 */
using CALRIRIX.Business.Positions.Session;
using CALRIRIX.Business.Positions.XMLBinding;
using CALRIRIX.Business.Positions.Decorators;
using CALRIRIX.Business.ScaleFactor;
using System.Collections.Generic;
using System;

namespace CALRIRIX.Business.Positions.Core
{
    public class PositionClassFactory
    {
        /// <summary>
        /// The three typed constructors receive the entry's DealID and Account along with the entry
        /// itself. The delete case passes only the entry and the scale factor service.
        /// </summary>
        public static PosKeeperEntry GetPosition(PosKeeperEntry entry, IUserManager userManager, IScaleFactorService scaleFactorService)

        {
            if (entry.PosKeeperOperation == PosKeeperConstants.PHYSICALHOLDING)
            {
                return new PortfolioDefinition(entry.DealID, entry.Account, entry, userManager, scaleFactorService);
            }
            else if (entry.PosKeeperOperation == PosKeeperConstants.OPENPOSITION)
            {
                return new OpenPositionDefinition(entry.DealID, entry.Account, entry, userManager, scaleFactorService);
            }
            else if (entry.PosKeeperOperation == PosKeeperConstants.WORKINGORDER)
            {
                return new WorkingOrderDefinition(entry.DealID, entry.Account, entry, userManager, scaleFactorService);
            }
            else if (entry.PosKeeperOperation == PosKeeperConstants.DELETE)
            {
                return new PosKeeperEntry(entry, scaleFactorService);
            }
           
            throw new Exception("Failed to generate concrete type for entry");
        }

        /// <summary>
        /// The result is built eagerly into a list. A single entry with an unknown operation throws
        /// and aborts the whole call, so no partial result is returned.
        /// </summary>
        public static IEnumerable<PosKeeperEntry> GetPositions(IEnumerable<PosKeeperEntry> entries)
        {
            var joinedPositions = new List<PosKeeperEntry>();

            foreach (var entry in entries)
            {
                joinedPositions.Add(GetPosition(entry, UserManager.Instance, ScaleFactorService.Instance));
            }

            return joinedPositions;
        }
    }
}
