/*
 * Defines a fixed set of named validation results, each built from a string name and a flag.
 */
using RentaLia.Server.Commands.Shared;

namespace DalleNia
{
    /// <summary>
    /// Each field is created once when the class initialises and is then shared by every caller.
    /// </summary>
    public static class ValidationCodes
    {
        /// <summary>
        /// The flag is true for SUCCESS, SCHEDULE_NOT_ACTIVE and CHEAT_SUCCESS and false for the
        /// other seventeen.
        /// </summary>
        public static readonly ValidationCode SUCCESS = new ValidationCode("SUCCESS", true);
        public static readonly ValidationCode ALREADY_OWNED = new ValidationCode("ALREADY_OWNED", false);
        public static readonly ValidationCode INSUFFICIENT_CURRENCY = new ValidationCode("INSUFFICIENT_CURRENCY", false);
        public static readonly ValidationCode INSUFFICIENT_ENERGY = new ValidationCode("INSUFFICIENT_ENERGY", false);
        public static readonly ValidationCode INVALID_EVENT_MISSION_ID = new ValidationCode("INVALID_EVENT_MISSION_ID", false);
        public static readonly ValidationCode ORDER_NOT_COMPLETE = new ValidationCode("ORDER_NOT_COMPLETE", false);
        public static readonly ValidationCode DUPLICATE_FRIEND = new ValidationCode("DUPLICATE_FRIEND", false);
        public static readonly ValidationCode INVALID_PLAYER_ID = new ValidationCode("INVALID_PLAYER_ID", false);
        public static readonly ValidationCode INVALID_FRIEND_ID = new ValidationCode("INVALID_FRIEND_ID", false);
        public static readonly ValidationCode EVENT_REWARD_MISMATCH = new ValidationCode("EVENT_REWARD_MISMATCH", false);
        public static readonly ValidationCode ITEM_LOCKED = new ValidationCode("ITEM_LOCKED", false);
        /// <summary>
        /// Despite the name, this code passes true, the same flag that SUCCESS uses.
        /// </summary>
        public static readonly ValidationCode SCHEDULE_NOT_ACTIVE = new ValidationCode("SCHEDULE_NOT_ACTIVE", true);
        /// <summary>
        /// The string is the field name plus three question marks, so string comparisons must use
        /// that exact text.
        /// </summary>
        public static readonly ValidationCode POSSIBLE_TIME_TRAVEL = new ValidationCode("POSSIBLE_TIME_TRAVEL???", false);
        public static readonly ValidationCode COULD_NOT_VALIDATE_RECEIPT = new ValidationCode("COULD_NOT_VALIDATE_RECEIPT", false);
        /// <summary>
        /// CHEAT_SUCCESS and CHEAT_FAILURE form a pair with opposite flags.
        /// </summary>
        public static readonly ValidationCode CHEAT_SUCCESS = new ValidationCode("CHEAT_SUCCESS", true);
        public static readonly ValidationCode CHEAT_FAILURE = new ValidationCode("CHEAT_FAILURE", false);
        public static readonly ValidationCode INVALID_PURCHASE_ID = new ValidationCode("INVALID_PURCHASE_ID", false);
        public static readonly ValidationCode ALREADY_COLLECTED = new ValidationCode("ALREADY_COLLECTED", false);
        public static readonly ValidationCode EVENT_EXPIRED = new ValidationCode("EVENT_EXPIRED", false);
        public static readonly ValidationCode INVALID_DAILY_DEAL_REWARD = new ValidationCode("INVALID_DAILY_DEAL_REWARD", false);
    }
}
