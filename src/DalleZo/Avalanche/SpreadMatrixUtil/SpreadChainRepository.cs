/*
 * Shares one SpreadChain per root string, built with the single-argument constructor, through a
 * static, reference-counted dictionary. Get adds a reference, and Release removes and disposes the
 * chain when its count reaches zero.
 */
using System.Collections.Generic;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.SpreadMatrix;

namespace DalleZo.Avalanche.SpreadMatrixUtil {
    internal class SpreadChainRepository {
        static public SpreadChain Get(string root) {
            if (ourChains.ContainsKey(root)) {
                SpreadChain chain = ourChains[root];
                chain.RefCount += 1;
                return chain;
            } else {
                SpreadChain chain = new SpreadChain(root);
                ourChains[root] = chain;
                chain.RefCount = 1;
                return chain;
            }
        }

        static public void Release(SpreadChain chain) {
            if ((chain.RefCount -= 1) <= 0) {
                // The entry is found by the chain's Root, so that must still equal the key passed
                // to Get.
                string root = chain.Root;
                ourChains.Remove(root);
                chain.Dispose();
            }
        }

        static private Dictionary<string, SpreadChain> ourChains = new Dictionary<string, SpreadChain>();
    }
}
