/*
 * Declares one enum of event identifiers, grouped only by name prefix: loading, slots, errors, ux,
 * stores, stream, feature, ftue, notification, new_player_first_events, and the coin_source and
 * mb_source inflow and outflow names, plus a few single members. No member has an explicit value,
 * so each takes its zero-based position in declaration order. The enum has no methods or
 * attributes, so any meaning beyond these numbers and names comes from the code that uses it.
 */
namespace CYNOVIA.Stats
{
    /// <summary>
    /// Because values come from position, inserting, removing or reordering a member renumbers
    /// every member below it, and any stored or compared number would then name a different event.
    /// Calling ToString on a member gives its exact declared name, so renaming a member also
    /// changes that text. Members appended after the last one leave all existing values unchanged.
    /// </summary>
    public enum StatsId
    {
        /// <summary>
        /// install is 0, so default(StatsId), a new array element of this type and an unassigned
        /// field of this type all read as install rather than as no event.
        /// </summary>
        install,
        session_start,

        /// <summary>
        /// The loading members run from 2 to 17, mostly in started and loaded pairs; the bundle
        /// pair (14, 15) is declared between loading_lobby_started (13) and loading_lobby_loaded
        /// (16).
        /// </summary>
        loading_game_load_started,
        loading_config_started,
        loading_config_loaded,
        loading_client_manifest_started,
        loading_client_manifest_loaded,
        loading_slot_manifest_started,
        loading_slot_manifest_loaded,
        loading_logging_in,
        loading_logged_in,
        loading_assets_started,
        loading_assets_loaded,
        loading_lobby_started,
        loading_bundle_started,
        loading_bundle_loaded,
        loading_lobby_loaded,
        loading_game_loaded,

        /// <summary>
        /// Prefixes are not contiguous: counting on from 18 here, ux_pays_impression is 29 and
        /// ux_pays_return_to_slot is 30 inside the slots block, and ux_locked_slot_impression is
        /// 32, so a numeric range cannot pick out one prefix.
        /// </summary>
        slots_cheat_detected,
        slots_low_coins,
        slots_out_of_coins,
        slots_slot_download_started,
        slots_slot_downloaded,
        slots_slot_load_started,
        slots_slot_loaded,
        slots_spin_started,
        slots_spin_completed,
        slots_win,
        slots_unlocked,
        ux_pays_impression,
        ux_pays_return_to_slot,
        slots_special_award,

        ux_locked_slot_impression,

        /// <summary>
        /// coin_source and mb_source members appear in many separate places below, each named for
        /// one source, alongside the plain coin_source_inflow and mb_source_inflow members declared
        /// later.
        /// </summary>
        coin_source_inflow_gifts_collected,
        coin_source_inflow_incentivized_click,
        coin_source_inflow_level_up,
        mb_source_inflow_level_up,

        /// <summary>
        /// This errors block is separate from slots_cheat_detected, so errors_cheat_detected is a
        /// different value; errors_zendesk_fail is declared much further down among the zendesk
        /// members.
        /// </summary>
        errors_negative_bankroll,
        errors_mb_dropped,
        errors_minor,
        errors_major,
        errors_warning,
        errors_noInternet,
        errors_inactivity,
        errors_low_memory,
        errors_cheat_detected,

        ux_win_type_clicked_share,
        ux_win_type_clicked_share_x,
        ux_win_type_impression,

        /// <summary>
        /// ux_clicked_challenges belongs to this block by name but is declared later, next to the
        /// challenge members.
        /// </summary>
        ux_clicked_bankroll,
        ux_clicked_flashsale,
        ux_clicked_getcoins,
        ux_clicked_gifts,
        ux_clicked_home,
        ux_clicked_invite,
        ux_clicked_income,

        ux_level_up_impression,
        ux_level_up_impression_clicked_collect,

        ux_unlocked_slot_impression,
        ux_unlocked_slot_clicked_close,
        ux_unlocked_slot_clicked_go,

        ux_update_flow_impression,
        ux_update_flow_clicked_close,
        ux_update_flow_clicked_update,

        ux_token_unlocked,

        ux_low_power_impression,
        ux_low_power_clicked_close,
        ux_low_memory_impression,
        ux_low_memory_clicked_close,

        ux_widget_hot_offer_clicked,
        ux_widget_starter_pack_clicked,

        stores_impression,
        stores_clicked_buy,
        stores_purchase_completed,

        coin_source_inflow_purchase_completed,

        mb_source_inflow_purchase_completed,
        stores_award_impression,
        stores_clicked_collect,

        stream_clicked,
        stream_post,

        ux_burger_menu_click,
        ux_burger_menu_settings_click,
        ux_burger_menu_world_map_click,

        ux_settings_clicked_sound_music,
        ux_settings_clicked_sound_fx,
        ux_settings_clicked_full_screen,
        ux_settings_clicked_customer_support,
        ux_settings_clicked_tos,
        ux_settings_clicked_privacy,
        ux_settings_clicked_login,
        ux_settings_clicked_logout,
        ux_settings_clicked_x,

        ux_token_select_impression,
        ux_token_select,

        /// <summary>
        /// These stream_post_timeline members are separate from stream_clicked and stream_post
        /// declared earlier, so the stream members do not form one block of values.
        /// </summary>
        stream_post_timeline_token_share,
        stream_post_timeline_token_updated_share,

        ux_token_celebration_impression,
        ux_token_unlock,

        ux_clicked_challenges,

        feature_challenge_impression,
        feature_challenge_impression_click_x,
        feature_challenge_tab_click,
        feature_challenge_tab_special_click,
        feature_challenge_start,
        feature_challenge_start_featured,
        feature_challenge_complete,
        feature_challenge_collect,

        mb_source_inflow_challenge,
        feature_challenge_get_new_challenges_click,
        feature_challenge_get_new_challenges_impression,
        feature_challenge_get_new_challenges_impression_replace,
        /// <summary>
        /// An outflow member is declared inside the feature_challenge group, so grouping by feature
        /// name and grouping by coin flow do not line up with declaration order.
        /// </summary>
        coin_source_outflow_get_new_tasks,

        feature_challenge_rolled,
        feature_challenge_rolled_featured,

        feature_challenge_abandoned,
        feature_challenge_abandoned_featured,

        feature_challenge_get_new_challenges_impression_cancel,

        feature_quest_click,

        mb_source_outflow_quest,
        feature_quest_insufficient_mb_impression,

        feature_quest_complete,
        feature_quest_collect,
        coin_source_inflow_quest,
        feature_quest_available_completion,

        ux_daily_bonus_impression,
        ux_daily_bonus_impression_collect,

        coin_source_inflow_timed_bonus_collect_daily,
        mb_source_inflow_timed_bonus_collect_daily,

        coin_source_inflow_timed_bonus_collect_hourly,

        ftue_start,
        ftue_step,
        ftue_complete,

        gift_sent,
        invite_accepted,
        invite_sent,

        ux_send_gift_clicked,
        ux_gift_center_impression,
        ux_send_gift_impression,
        ux_gift_center_gifts_tab_clicked,
        ux_gift_center_invite_tab_clicked,
        ux_gift_center_income_tab_clicked,

        coin_source_inflow_facebook_connect,

        ux_facebook_connect_impression,
        ux_facebook_connect_clicked_connect,
        ux_facebook_connect_clicked_x,
        ux_facebook_connect_successful_connect,
        ux_facebook_connect_failed_connect,

        /// <summary>
        /// These mirror many loading, slots and stores names under their own prefix; each is a
        /// distinct value, so a plain member and its new_player_first_events form are never equal.
        /// </summary>
        new_player_first_events_game_load_started,
        new_player_first_events_game_loaded,
        new_player_first_events_bet_changed,
        new_player_first_events_big_win,
        new_player_first_events_bonus_collected,
        new_player_first_events_collected_gift,
        new_player_first_events_low_coins,
        new_player_first_events_out_of_coins,
        new_player_first_events_purchase,
        new_player_first_events_second_slot_loaded,
        new_player_first_events_slot_loaded,
        new_player_first_events_sent_gift,
        new_player_first_events_slot_download_started,
        new_player_first_events_slot_downloaded,
        new_player_first_events_slot_load_started,
        new_player_first_events_spin_completed,
        new_player_first_events_spin_started,
        new_player_first_events_store_impression,
        new_player_first_events_win,

        ux_age_gate_clicked_play,
        ux_age_gate_failed,
        ux_age_gate_impression,
        ux_age_gate_success,
        ux_age_gate_locked,

        feature_preview_slot_inactive_button_clicked,

        feature_preview_slot_inactive_dialog_impression,
        feature_preview_slot_inactive_dialog_clicked_close,

        feature_preview_slot_active_button_clicked,

        feature_preview_slot_active_dialog_impression,
        feature_preview_slot_active_dialog_clicked_play,
        feature_preview_slot_active_dialog_clicked_close,

        notification_app_to_user_clicked,
        notification_clicked_incentivized,
        notification_clicked_nonincentivized,
        coin_source_notification_clicked,
        mb_source_notification_clicked,

        /// <summary>
        /// These plain inflow members carry no source suffix and are separate values from every
        /// suffixed coin_source_inflow and mb_source_inflow member.
        /// </summary>
        coin_source_inflow,
        mb_source_inflow,

        feature_special_available_completion,
        feature_special_insufficient_mb_impression,

        feature_special_click,
        feature_special_complete,
        feature_special_collect,
        mb_source_outflow_special,
        coin_source_inflow_special,

        feature_new_block_dialog_world_impression,
        feature_new_block_dialog_world_clicked_play,
        feature_new_block_dialog_world_clicked_close,

        notification_app_to_user_clicked_nonincentivized_npc,

        /// <summary>
        /// monetization, system_info, low_power_mode and adjust_attribution stand alone with no
        /// prefix group; low_power_mode is a different value from ux_low_power_impression.
        /// </summary>
        monetization,

        system_info,

        low_power_mode,

        adjust_attribution,

        ux_max_level_dialog_impression,
        ux_max_level_dialog_clicked_close,

        feature_tycoon_mode_intro_dialog_impression,
        feature_tycoon_mode_intro_dialog_clicked_close,
        feature_tycoon_mode_intro_dialog_clicked_payout,
        feature_tycoon_mode_widget_clicked,

        feature_tycoon_mode_leaderboard_dialog_clicked_help,
        feature_tycoon_mode_leaderboard_dialog_impression,
        feature_tycoon_mode_leaderboard_dialog_top_tycoons,
        feature_tycoon_mode_leaderboard_dialog_clicked_close,
        feature_tycoon_mode_leaderboard_dialog_rewards,

        feature_tycoon_mode_trophy_earned_collected,

        feature_tycoon_mode_rank_up_impression,
        feature_tycoon_mode_rank_up_clicked_close,
        feature_tycoon_mode_rank_up_clicked_payout,
        feature_tycoon_mode_tier_up,
        feature_tycoon_mode_season_end_dialog_impression,
        feature_tycoon_mode_season_end_dialog_clicked_collect,
        feature_tycoon_mode_top_finisher_dialog_impression,
        feature_tycoon_mode_top_finisher_dialog_clicked_close,
        feature_tycoon_mode_top_finisher_winner_impression,
        feature_tycoon_mode_top_finisher_winner_clicked_collect,
        feature_tycoon_mode_leaderboard_start,
        feature_tycoon_mode_leaderboard_end,

        coin_source_inflow_tycoon_mode,
        mb_source_inflow_tycoon_mode,

        ux_rate_us_impression,
        ux_rate_us_clicked_rateusnow,
        ux_rate_us_rated,
        ux_rate_us_clicked_close,
        coin_source_inflow_rate_us,

        ux_zendesk_ticket_dialog_impression,
        ux_zendesk_ticket_dialog_invalid_input,
        ux_zendesk_ticket_dialog_clicked_submit,
        ux_zendesk_ticket_dialog_submitted,
        ux_zendesk_ticket_dialog_clicked_close,
        errors_zendesk_fail,
        ux_zendesk_confirmation_dialog_impression,
        ux_zendesk_confirmation_dialog_clicked_close,

        ux_zendesk_redirect,
        ux_zendesk_correction_dialog_impression,
        ux_zendesk_correction_dialog_clicked_close,

        coin_source_inflow_zendesk,
        /// <summary>
        /// As the last member, this one takes the highest value; a member appended after it gets
        /// that value plus one.
        /// </summary>
        mb_source_inflow_zendesk
    }
}
