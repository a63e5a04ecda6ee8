namespace CTI32NetLib
{
    /// <summary>
    	/// Identifies specific reasons why a call could not connect. 
    	/// </summary>
    public enum ISDNCodes : int
    {
        /// <summary>
        /// Minus one lies outside the 0 to 127 cause range, so it cannot collide with a real cause.
        /// Every other member equals its cause number, so an int cause casts straight to this enum.
        /// A number with no member here, such as 10, still casts without error and simply has no
        /// name, so check with Enum.IsDefined before relying on one. Because the values skip
        /// numbers, walk them with Enum.GetValues rather than by counting up. A field that was
        /// never assigned holds NONE (0), not UNDEFINED_CODE.
        /// </summary>
        UNDEFINED_CODE = -1,

        /// <summary> Corresponding to SS7 cause 0</summary>
        NONE = 0,
        /// <summary> Corresponding to SS7 cause 1</summary>
        UNASSIGNED_NUMBER= 1,
        /// <summary> Corresponding to SS7 cause 2</summary>
        NO_ROUTE = 2,
        /// <summary> Corresponding to SS7 cause 3</summary>
        NO_ROUTE_TO_DEST= 3,
        /// <summary> Corresponding to SS7 cause 4</summary>
        SEND_SPECIAL_ITONE= 4,
        /// <summary> Corresponding to SS7 cause 5</summary>
        MISDIALED_TRUNK_PREFIX = 5,
        /// <summary> Corresponding to SS7 cause 6</summary>
        CHANNEL_UNACCEPTABLE= 6,
        /// <summary> Corresponding to SS7 cause 7</summary>
        CALL_AWARDED_IN_EST_CHAN = 7,
        /// <summary> Corresponding to SS7 cause 8</summary>
        PREEMPTION = 8,
        /// <summary> Corresponding to SS7 cause 9</summary>
        PREEMPTION_CHAN_RESERVED = 9,
        
        /// <summary> Corresponding to SS7 cause 16</summary>
        NORMAL_CLEARING = 16,
        /// <summary> Corresponding to SS7 cause 17</summary>
        USER_BUSY = 17,
        /// <summary> Corresponding to SS7 cause 18</summary>
        NO_USER_RESPONDING = 18,
        /// <summary> Corresponding to SS7 cause 19</summary>
        NO_ANSWER_FROM_USER = 19,
        /// <summary> Corresponding to SS7 cause 20</summary>
        SUBSCRIBER_ABSENT = 20,
        /// <summary> Corresponding to SS7 cause 21</summary>
        CALL_REJECTED = 21,
        /// <summary> Corresponding to SS7 cause 22</summary>
        NUMBER_CHANGED = 22,
        /// <summary> Corresponding to SS7 cause 26</summary>
        NON_SELECTED_USR_CLEAR = 26,
        /// <summary> Corresponding to SS7 cause 27</summary>
        DEST_OUT_OF_ORDER = 27,
        /// <summary> Corresponding to SS7 cause 28</summary>
        INVALID_NUMBER_FORMAT = 28,
        /// <summary> Corresponding to SS7 cause 29</summary>
        FACILITY_REJECTED = 29,
        /// <summary> Corresponding to SS7 cause 30</summary>
        RESP_TO_STAT_ENQ = 30,
        /// <summary> Corresponding to SS7 cause 31</summary>
        UNSPECIFIED_CAUSE = 31,
        /// <summary> Corresponding to SS7 cause 34</summary>
        NO_CIRCUIT_AVAILABLE = 34,
        /// <summary> Corresponding to SS7 cause 38</summary>
        NETWORK_OUT_OF_ORDER = 38,
        /// <summary> Corresponding to SS7 cause 39</summary>
        PFM_CONN_OUT_OF_SERVICE = 39,
        /// <summary> Corresponding to SS7 cause 40</summary>
        PFM_CONN_OPERATIONAL = 40,
        /// <summary> Corresponding to SS7 cause 41</summary>
        TEMPORARY_FAILURE = 41,
        /// <summary> Corresponding to SS7 cause 42</summary>
        NETWORK_CONGESTION = 42,
        /// <summary> Corresponding to SS7 cause 43</summary>
        ACCESS_INFO_DISCARDED = 43,
        /// <summary> Corresponding to SS7 cause 44</summary>
        REQ_CHANNEL_NOT_AVAIL = 44,
        /// <summary> Corresponding to SS7 cause 45</summary>
        PRE_EMPTED = 45,
        /// <summary> Corresponding to SS7 cause 46</summary>
        CALL_BLOCKED = 46,
        /// <summary> Corresponding to SS7 cause 47</summary>
        RESOURCE_UNAVAILABLE = 47,
        /// <summary> Corresponding to SS7 cause 49</summary>
        QOS_UNAVAILABLE = 49,
        /// <summary> Corresponding to SS7 cause 50</summary>
        FACILITY_NOT_SUBSCRIBED = 50,
        /// <summary> Corresponding to SS7 cause 51</summary>
        BEARER_INCOMPAT_SERVICE = 51,
        /// <summary> Corresponding to SS7 cause 52</summary>
        OUTGOING_CALL_BARRED = 52,
        /// <summary> Corresponding to SS7 cause 53</summary>
        OUTGOING_BARRED_IN_CUG = 53,
        /// <summary> Corresponding to SS7 cause 54</summary>
        INCOMING_CALL_BARRED = 54,
        /// <summary> Corresponding to SS7 cause 55</summary>
        INCOMING_BARRED_IN_CUG = 55,
        /// <summary> Corresponding to SS7 cause 57</summary>
        BEAR_CAP_NOT_AUTHL = 57,
        /// <summary> Corresponding to SS7 cause 58</summary>
        BEAR_CAP_NOT_AVAIL = 58,
        /// <summary> Corresponding to SS7 cause 62</summary>
        INCONSISTANT_OUTB_INFO = 62,
        /// <summary> Corresponding to SS7 cause 63</summary>
        SERVICE_NOT_AVAIL = 63,
        /// <summary> Corresponding to SS7 cause 65</summary>
        CAP_NOT_IMPLEMENTED = 65,
        /// <summary> Corresponding to SS7 cause 66</summary>
        CHAN_NOT_IMPLEMENTED = 66,
        /// <summary> Corresponding to SS7 cause 69</summary>
        FACILITY_NOT_IMPLEMENT = 69,
        /// <summary> Corresponding to SS7 cause 70</summary>
        RESTRICTED_DIG_INFO_ONLY = 70,
        /// <summary> Corresponding to SS7 cause 79</summary>
        SERVICE_NOT_IMPLEMENTED = 79,
        /// <summary> Corresponding to SS7 cause 81</summary>
        INVALID_CALL_REF = 81,
        /// <summary> Corresponding to SS7 cause 82</summary>
        CHAN_DOES_NOT_EXIST = 82,
        /// <summary> Corresponding to SS7 cause 83</summary>
        BAD_CALL_ID_FOR_SUS_CALL = 83,
        /// <summary> Corresponding to SS7 cause 84</summary>
        CALL_ID_NOT_IN_USE = 84,
        /// <summary> Corresponding to SS7 cause 85</summary>
        NO_SUSPENDED_CALL = 85,
        /// <summary> Corresponding to SS7 cause 86</summary>
        CALL_ID_CLEARED = 86,
        /// <summary> Corresponding to SS7 cause 87</summary>
        NOT_MEMBER_OF_CUG = 87,
        /// <summary> Corresponding to SS7 cause 88</summary>
        INCOMPATIBLE_DEST = 88,
        /// <summary> Corresponding to SS7 cause 90</summary>
        NONEXISTENT_CUG = 90,
        /// <summary> Corresponding to SS7 cause 91</summary>
        INVALID_TRANS_NETWORK = 91,
        /// <summary> Corresponding to SS7 cause 95</summary>
        INVALID_MSG_UNSPEC = 95,
        /// <summary> Corresponding to SS7 cause 96</summary>
        MANDATORY_IE_MISSING = 96,
        /// <summary> Corresponding to SS7 cause 97</summary>
        NONEXISTENT_MSG = 97,
        /// <summary> Corresponding to SS7 cause 98</summary>
        WRONG_MESSAGE = 98,
        /// <summary> Corresponding to SS7 cause 99</summary>
        BAD_INFO_ELEM = 99,
        /// <summary> Corresponding to SS7 cause 100</summary>
        INVALID_ELEM_CONTENTS = 100,
        /// <summary> Corresponding to SS7 cause 101</summary>
        WRONG_MSG_FOR_STATE = 101,
        /// <summary> Corresponding to SS7 cause 102</summary>
        TIMER_EXPIRY = 102,
        /// <summary> Corresponding to SS7 cause 103</summary>
        MANDATORY_IE_LEN_ERR = 103,
        /// <summary> Corresponding to SS7 cause 110</summary>
        MSG_W_UNRECOGNIZED_PARAM  = 110,
        /// <summary> Corresponding to SS7 cause 111</summary>
        PROTOCOL_ERROR = 111,
        /// <summary> Corresponding to SS7 cause 127</summary>
        INTERWORKING_UNSPEC = 127,
    }
}
