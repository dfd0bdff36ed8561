using System;
using UnityEngine;

namespace Meldania.Ad {
    // A plain GET of the old ad system; the callback gets the finished WWW.
    public static class Transaction {
        public static void Create(string url) {
            Create(url, null);
        }

        public static void Create(string url, Action<WWW> callback) {
            IOInstruction instruction = new IOInstruction();
            instruction.absoluteUri = url;
            if (callback != null) {
                instruction.callback = job => callback(job.Asset as WWW);
            }
            UnityIO.Load(instruction);
        }
    }
}
