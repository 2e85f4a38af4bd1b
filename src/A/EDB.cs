namespace A
{
    /// <summary>
    /// Connection object that hands out ConnectRequest instances and reports state changes through
    /// the base class events.
    /// </summary>
    public class EDB : LUQ, RUQ, System.IDisposable, System.IServiceProvider, System.ComponentModel.Design.IServiceContainer, TUQ, MUQ, AUQ
    {
        public EDB(WOB I, GUQ Z) : base(I, Z)
        {
        }

        /// <summary>
        /// Reports every capability bit, since CUQ.QL is 15, the union of Z, DL, LL and WL.
        /// </summary>
        public override CUQ LL() 
        {
            return CUQ.QL; 
        }

        /// <summary>
        /// Builds a request that captures the mode, parameter and flags now; the connect work runs
        /// later when the request executes.
        /// </summary>
        public override YMN AL(FUQ I, nint Z, SDB DL, ZALRELIN.Device.SyncCompletedHandler LL, object WL)
        {
            return new ConnectRequest(this, I, Z, DL, LL, WL);
        }

        /// <summary>
        /// Accepts every KUQ value and flag combination without checking them.
        /// </summary>
        protected override bool QL(GJN I, KUQ Z, SDB DL)
        {
            return true;
        }

        /// <summary>
        /// CW runs before reporting success, so its effect is in place by the time callers see
        /// true.
        /// </summary>
        protected override bool PL(GJN I, UOB Z)
        {
            CW();
            return true;
        }

        private class Context
        {
            public Context()
            {
            }
        }

        /// <summary>
        /// One connect attempt; it returns early when the device already reached the state the mode
        /// requires.
        /// </summary>
        private class ConnectRequest : YMN
        {
            public ConnectRequest(EDB owner, FUQ mode, nint parameter, SDB flags, ZALRELIN.Device.SyncCompletedHandler completed, object userState) : base(completed, userState)
            {
                this.owner = owner;
                this.mode = mode;
                this.parameter = parameter;
                this.flags = flags;
            }

            /// <summary>
            /// Runs the connect and always restores a settled state and raises events, even when
            /// the connect throws.
            /// </summary>
            protected override bool I(object state)
            {
                switch (this.mode)
                {
                    case FUQ.I:
                    case FUQ.Z:
                        {
                            if (owner.SQ == YUQ.Ready || owner.SQ == YUQ.Online)
                            {
                                return true;
                            }
                            break;
                        }
                    case FUQ.DL:
                        {
                            if (owner.SQ == YUQ.Online)
                            {
                                return true;
                            }
                            break;
                        }
                }

                // Registers this request with the owner before the connect starts.
                owner.TW(this);

                try
                {
                    // Connects with no callback and waits on the returned task through NB with
                    // argument 1.
                    return this.NB(this.owner.ZL(this.mode, this.parameter, this.flags, null, CDB.I), 1);
                }
                finally
                {
                    // A connect that ends while still Connecting falls back to Offline, so
                    // listeners never see a stuck Connecting state.
                    if (owner.SQ == YUQ.Connecting)
                    {
                        owner.SQ = YUQ.Offline;
                    }

                    // The event args carry the final state after the fallback above.
                    VDB stateArgs = new(this, this.owner.SQ, base.ZL);
                    // JW fires only while VQ is true; ZW fires on every attempt.
                    if (owner.VQ)
                    {
                        this.owner.JW(stateArgs);
                    }
                    this.owner.ZW(stateArgs);
                }
            }

            private EDB owner = null;
            private FUQ mode;
            private nint parameter;
            private SDB flags;
        }
    }
}
