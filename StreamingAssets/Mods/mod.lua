-- Your mod: this file runs on every load, after the game's Lua/main.lua, in the same globals.
-- Change items (e.g. factory.recipes), add new ones with New("CItem_ContentLua") and CreateLuaEntityList(...).
print("- Mod loaded")
