/*
 * Shares one RollingFuturesChain per root string through a static, reference-counted dictionary.
 * Get builds the chain with SpreadKit.BaseKit on the first request and raises the count on later
 * ones. Release lowers the count and disposes the chain when it reaches zero.
 */
using System.Collections.Generic;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.RecordSuite;
using DalleZo.Utility;

namespace DalleZo.Avalanche.SpreadMatrixUtil
{
    public class RollingFuturesChainRepository {
        public static RollingFuturesChain Get(string root) {
            if (ourChains.ContainsKey(root)) {
                var chain = ourChains[root];
                chain.RefCount += 1;
                return chain;
            } else {
                var chain = new RollingFuturesChain(SpreadKit.BaseKit, root);
                ourChains[root] = chain;
                chain.RefCount = 1;
                return chain;
            }
        }

        public static void Release(RollingFuturesChain chain) {
            if ((chain.RefCount -= 1) <= 0) {
                // The entry is removed under the chain's Root, which must equal the key Get stored
                // it under.
                string root = chain.Root;
                ourChains.Remove(root);
                chain.Dispose();
            }
        }

        static private Dictionary<string, RollingFuturesChain> ourChains = new Dictionary<string, RollingFuturesChain>();
    }
}
