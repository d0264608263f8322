@echo off
net start BrimeRel
